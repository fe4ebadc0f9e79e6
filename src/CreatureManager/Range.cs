/*
 * Mutable pair of float bounds, min and max, that its constructor sets together.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace CreatureManager;

[PublicAPI]
public struct Range
{
    public float min;
    public float max;

    public Range(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
