/*
 * Describes a selectable chat model as parsed from server JSON. It includes provider details, the
 * supported reasoning modes, the default reasoning mode, a cost level and a default flag.
 * GetDisplayName puts the provider name and the model name together for display. Any cost level
 * that is present is clamped to the range 0 to 100.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatModel
    {
        public int Id { get; set; }
        public string ProviderCode { get; set; }
        public string ProviderName { get; set; }
        public string Name { get; set; }
        public string ApiModelId { get; set; }
        public List<string> ReasoningModes { get; set; }
        public string DefaultReasoning { get; set; }
        public int? CostLevel { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// For example, provider "Acme" and name "Fast" give "Acme - Fast". With no provider name
        /// the result is just Name, or "" if Name is null.
        /// </summary>
        public string GetDisplayName()
        {
            if (String.IsNullOrWhiteSpace(ProviderName)) return Name ?? "";
            return ProviderName + " - " + Name;
        }

        public static ChatModel FromDictionary(Dictionary<string, object> data)
        {
            return new ChatModel
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                ProviderCode = JsonObjectReader.GetString(data, "provider_code"),
                ProviderName = JsonObjectReader.GetString(data, "provider_name"),
                Name = JsonObjectReader.GetString(data, "name"),
                ApiModelId = JsonObjectReader.GetString(data, "api_model_id"),
                DefaultReasoning = JsonObjectReader.GetString(data, "default_reasoning"),
                ReasoningModes = JsonObjectReader.GetStringList(data, "reasoning_modes"),
                CostLevel = GetCostLevel(data),
                IsDefault = JsonObjectReader.GetBool(data, "is_default")
            };
        }

        /// <summary>
        /// An absent cost level stays null, so "unknown" can be told apart from 0. Values out of
        /// range are clamped, so 150 becomes 100 and -5 becomes 0.
        /// </summary>
        private static int? GetCostLevel(Dictionary<string, object> data)
        {
            int? rawValue = JsonObjectReader.GetNullableInt(data, "cost_level");
            return rawValue.HasValue ? Math.Max(0, Math.Min(100, rawValue.Value)) : (int?)null;
        }
    }
}
