/*
 * Small working replacement for the LocalizationManager mod library, compiled into the plugin as
 * that library is meant to be: Load adds the words of the plugin's embedded
 * translations/English.yml to the game's Localization.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using YamlDotNet.Serialization;

namespace LocalizationManager;

public static class Localizer
{
    public static void Load()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using Stream stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.translations.English.yml")!;
        foreach ((string key, string text) in new DeserializerBuilder().Build()
                     .Deserialize<Dictionary<string, string>>(new StreamReader(stream)))
            Localization.instance.AddWord(key, text);
    }
}
