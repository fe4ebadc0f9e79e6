/*
 * Attribute that carries one string, stored in its readonly internalName field.
 */
namespace CreatureManager;

public class InternalName : System.Attribute
{
    public readonly string internalName;

    public InternalName(string internalName)
    {
        this.internalName = internalName;
    }
}
