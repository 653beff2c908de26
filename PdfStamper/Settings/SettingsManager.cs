/*
 * Loads stamp settings from the common settings store under the stamp feature key. The first
 * non-null stored string is parsed as a JSON array of settings models, and the model whose
 * TypeName equals the document's type name is chosen. When nothing is stored, the JSON parses to
 * null, or no type matches, the built-in default model is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper.Settings
{
    internal class SettingsManager
    {
        private readonly ISettingsStore _settingsStore;

        public SettingsManager(ISettingsStore settingsStore)
        {
            _settingsStore = settingsStore;
        }

        public SettingsModel GetStampSettings(IObject document)
        {
            var jsonString = _settingsStore.GetCommonSetting(Constants.STAMP_FEATURE_KEY).FirstOrDefault(x => x != null);
            var settingsModels = DeserializeSettings(jsonString);
            // Type names are compared case-sensitively, and if a name repeats, the first model
            // with it wins.
            return settingsModels.FirstOrDefault(x => x.TypeName == document.Type.Name)
                      ?? SettingsModel.GetDefault();
        }

        private IEnumerable<SettingsModel> DeserializeSettings(string? jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
                return Array.Empty<SettingsModel>();
            return JsonConvert.DeserializeObject<IEnumerable<SettingsModel>>(jsonString) ?? Array.Empty<SettingsModel>();
        }

        private string SerializeSettings(IEnumerable<SettingsModel> settings)
        {
            return JsonConvert.SerializeObject(settings, new JsonSerializerSettings { Formatting = Formatting.Indented });
        }
    }
}
