/*
 * Turns string-keyed dictionaries from the backend into component-number models, and builds the
 * dictionary sent back. Each reply type has a FromDictionary that reads snake_case keys through
 * JsonObjectReader. Nested objects are passed to the inner type's FromDictionary. For example, a
 * list result builds its scope and records, and a remember result builds its created records and
 * its skipped entries, each with a possible duplicate record. ComponentNumberInput goes the other
 * way, turning its non-null fields into a request payload. Scope keys and GetPreferred decide
 * which scope the user works in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ralroto.Services.Chat;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberRecord
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Project { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LastKnownFullPath { get; set; }
        public string RalrotoId { get; set; }
        public string ScopeType { get; set; }
        /// <summary>null → személyes scope, különben az adott céges fiók.</summary>
        public int? BusinessAccountId { get; set; }
        public int CreatedByUserId { get; set; }
        public string CreatedByName { get; set; }
        public string GenerationMethod { get; set; }
        public string GenerationTemplate { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public DateTimeOffset? UpdatedAt { get; set; }

        /// <summary>
        /// Null data gives null, and FromList and the match parser rely on that to drop entries.
        /// Both timestamps go through ParseMoment, so text that cannot be parsed becomes null
        /// instead of throwing.
        /// </summary>
        public static ComponentNumberRecord FromDictionary(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return null;
            }

            return new ComponentNumberRecord
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Number = JsonObjectReader.GetString(data, "number"),
                Project = JsonObjectReader.GetString(data, "project"),
                Name = JsonObjectReader.GetString(data, "name"),
                Description = JsonObjectReader.GetString(data, "description"),
                LastKnownFullPath = JsonObjectReader.GetString(data, "last_known_full_path"),
                RalrotoId = JsonObjectReader.GetString(data, "ralroto_id"),
                ScopeType = JsonObjectReader.GetString(data, "scope_type"),
                BusinessAccountId = JsonObjectReader.GetNullableInt(data, "business_account_id"),
                CreatedByUserId = JsonObjectReader.GetInt(data, "created_by_user_id"),
                CreatedByName = JsonObjectReader.GetString(data, "created_by_name"),
                GenerationMethod = JsonObjectReader.GetString(data, "generation_method"),
                GenerationTemplate = JsonObjectReader.GetString(data, "generation_template"),
                CreatedAt = ParseMoment(JsonObjectReader.GetString(data, "created_at")),
                UpdatedAt = ParseMoment(JsonObjectReader.GetString(data, "updated_at"))
            };
        }

        /// <summary>
        /// A null list gives an empty list. Null items are skipped because FromDictionary returns
        /// null for them, so the result never holds a null record.
        /// </summary>
        public static List<ComponentNumberRecord> FromList(List<Dictionary<string, object>> items)
        {
            var result = new List<ComponentNumberRecord>();
            if (items == null)
            {
                return result;
            }

            foreach (var item in items)
            {
                var record = FromDictionary(item);
                if (record != null)
                {
                    result.Add(record);
                }
            }

            return result;
        }

        /// <summary>
        /// Null or empty text gives null. Parsing uses the invariant culture, so the machine's
        /// locale does not change the result. AssumeUniversal makes text without an offset count as
        /// UTC, while text with an explicit offset keeps it. A failed parse gives null.
        /// </summary>
        private static DateTimeOffset? ParseMoment(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            DateTimeOffset value;
            return DateTimeOffset.TryParse(
                text,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal,
                out value) ? (DateTimeOffset?)value : null;
        }
    }

    /// <summary>
    /// Fields the client may send for a number. A null field means "do not send", while an empty
    /// string is still sent.
    /// </summary>
    internal sealed class ComponentNumberInput
    {
        public string Project { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LastKnownFullPath { get; set; }
        public string RalrotoId { get; set; }

        /// <summary>A backend felé küldött mezők (null értékűeket nem küldi el).</summary>
        public Dictionary<string, object> ToPayload(bool includeProject)
        {
            var payload = new Dictionary<string, object>();
            // Project is written only when the caller asks for it and it is non-null. For example,
            // includeProject false with Number "A-1" and every other field null yields just
            // {"number": "A-1"}.
            if (includeProject && Project != null)
            {
                payload["project"] = Project;
            }
            SetIfPresent(payload, "number", Number);
            SetIfPresent(payload, "name", Name);
            SetIfPresent(payload, "description", Description);
            SetIfPresent(payload, "last_known_full_path", LastKnownFullPath);
            SetIfPresent(payload, "ralroto_id", RalrotoId);
            return payload;
        }

        /// <summary>
        /// Only null is filtered, so "" overwrites nothing but is still included as a key.
        /// </summary>
        private static void SetIfPresent(Dictionary<string, object> payload, string key, string value)
        {
            if (value != null)
            {
                payload[key] = value;
            }
        }
    }

    internal sealed class ComponentNumberListResult
    {
        public ComponentNumberScope Scope { get; set; }
        public List<ComponentNumberRecord> Numbers { get; set; }
        public int Total { get; set; }

        /// <summary>
        /// Scope is null whenever the "scope" object reads as null, because
        /// ComponentNumberScope.FromDictionary returns null for null data.
        /// </summary>
        public static ComponentNumberListResult FromDictionary(Dictionary<string, object> data)
        {
            return new ComponentNumberListResult
            {
                Scope = ComponentNumberScope.FromDictionary(JsonObjectReader.GetObject(data, "scope")),
                Numbers = ComponentNumberRecord.FromList(JsonObjectReader.GetObjectList(data, "numbers")),
                Total = JsonObjectReader.GetInt(data, "total")
            };
        }
    }

    internal sealed class ComponentNumberCreateResult
    {
        public bool Created { get; set; }
        public bool ExactDuplicate { get; set; }
        public ComponentNumberRecord ComponentNumber { get; set; }

        /// <summary>
        /// Created and ExactDuplicate are read independently of each other. ComponentNumber is null
        /// when the nested "component_number" object reads as null.
        /// </summary>
        public static ComponentNumberCreateResult FromDictionary(Dictionary<string, object> data)
        {
            return new ComponentNumberCreateResult
            {
                Created = JsonObjectReader.GetBool(data, "created"),
                ExactDuplicate = JsonObjectReader.GetBool(data, "exact_duplicate"),
                ComponentNumber = ComponentNumberRecord.FromDictionary(JsonObjectReader.GetObject(data, "component_number"))
            };
        }
    }

    internal sealed class ComponentNumberMatch
    {
        /// <summary>
        /// Named match_type strings. IsExact compares only against TypeExact, so "similar",
        /// "contains" and any unknown value all count as non-exact.
        /// </summary>
        public const string TypeExact = "exact";
        public const string TypeSimilar = "similar";
        public const string TypeContains = "contains";

        public string MatchType { get; set; }
        public ComponentNumberRecord Record { get; set; }

        public bool IsExact
        {
            get { return MatchType == TypeExact; }
        }
    }

    internal sealed class ComponentNumberMatchResult
    {
        public List<ComponentNumberMatch> Matches { get; set; }
        public int Total { get; set; }

        public static ComponentNumberMatchResult FromDictionary(Dictionary<string, object> data)
        {
            var matches = new List<ComponentNumberMatch>();
            // An item whose record cannot be built is dropped together with its match type.
            // Because a non-null record implies a non-null item, the match_type read never sees
            // null data.
            foreach (var item in JsonObjectReader.GetObjectList(data, "matches"))
            {
                var record = ComponentNumberRecord.FromDictionary(item);
                if (record != null)
                {
                    matches.Add(new ComponentNumberMatch
                    {
                        MatchType = JsonObjectReader.GetString(item, "match_type"),
                        Record = record
                    });
                }
            }

            return new ComponentNumberMatchResult
            {
                Matches = matches,
                Total = Math.Max(JsonObjectReader.GetInt(data, "total"), matches.Count)
            };
        }
    }

    /// <summary>
    /// Egy "Jegyezz" kérésben kihagyott szám: duplikáció vagy ütközés esetén a meglévő
    /// rekord adataival együtt, hogy a felhasználó tudja mire bukott el a rögzítés.
    /// </summary>
    internal sealed class ComponentNumberSkipped
    {
        /// <summary>
        /// Reason strings that a skipped entry may carry. Reason is stored exactly as read, so
        /// values outside this set pass through unchanged.
        /// </summary>
        public const string ReasonAlreadyExists = "already_exists";
        public const string ReasonAlreadyRegistered = "already_registered";
        public const string ReasonConflict = "conflict";
        public const string ReasonRalrotoIdTaken = "ralroto_id_taken";
        public const string ReasonEmptyNumber = "empty_number";
        public const string ReasonWriteFailed = "write_failed";
        public const string ReasonInvalidRalrotoId = "invalid_ralroto_id";

        public string Number { get; set; }
        public string Reason { get; set; }
        public ComponentNumberRecord Duplicate { get; set; }

        /// <summary>
        /// Duplicate is null when the "duplicate" object reads as null, for example for reasons
        /// that carry no existing record.
        /// </summary>
        public static ComponentNumberSkipped FromDictionary(Dictionary<string, object> data)
        {
            return new ComponentNumberSkipped
            {
                Number = JsonObjectReader.GetString(data, "number"),
                Reason = JsonObjectReader.GetString(data, "reason"),
                Duplicate = ComponentNumberRecord.FromDictionary(JsonObjectReader.GetObject(data, "duplicate"))
            };
        }
    }

    internal sealed class ComponentNumberRememberResult
    {
        public List<ComponentNumberRecord> CreatedNumbers { get; set; }
        public List<ComponentNumberSkipped> SkippedNumbers { get; set; }
        public int CreatedCount { get; set; }
        public int SkippedCount { get; set; }

        /// <summary>
        /// Unlike matches, every skipped item is kept, because
        /// ComponentNumberSkipped.FromDictionary never returns null. CreatedCount and SkippedCount
        /// are taken from the reply as they are and are not reconciled with the list lengths.
        /// </summary>
        public static ComponentNumberRememberResult FromDictionary(Dictionary<string, object> data)
        {
            var skipped = new List<ComponentNumberSkipped>();
            foreach (var item in JsonObjectReader.GetObjectList(data, "skipped_numbers"))
            {
                skipped.Add(ComponentNumberSkipped.FromDictionary(item));
            }

            return new ComponentNumberRememberResult
            {
                CreatedNumbers = ComponentNumberRecord.FromList(JsonObjectReader.GetObjectList(data, "created_numbers")),
                SkippedNumbers = skipped,
                CreatedCount = JsonObjectReader.GetInt(data, "created_count"),
                SkippedCount = JsonObjectReader.GetInt(data, "skipped_count")
            };
        }
    }

    internal sealed class ComponentNumberPermissions
    {
        public bool CanCreate { get; set; }
        public bool CanRead { get; set; }
        public bool CanUpdate { get; set; }
        public bool CanDelete { get; set; }

        /// <summary>
        /// Grants all four rights. Scope parsing uses it when the reply has no permissions value.
        /// </summary>
        public static ComponentNumberPermissions Full()
        {
            return new ComponentNumberPermissions { CanCreate = true, CanRead = true, CanUpdate = true, CanDelete = true };
        }

        /// <summary>
        /// Null data gives all four rights false. That is the opposite of the Full default that
        /// scope parsing uses when the permissions key has no value.
        /// </summary>
        public static ComponentNumberPermissions FromDictionary(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return new ComponentNumberPermissions();
            }

            return new ComponentNumberPermissions
            {
                CanCreate = JsonObjectReader.GetBool(data, "can_create"),
                CanRead = JsonObjectReader.GetBool(data, "can_read"),
                CanUpdate = JsonObjectReader.GetBool(data, "can_update"),
                CanDelete = JsonObjectReader.GetBool(data, "can_delete")
            };
        }

        /// <summary>
        /// Writes the same four keys that FromDictionary reads, so a round trip keeps the values.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>
            {
                { "can_create", CanCreate },
                { "can_read", CanRead },
                { "can_update", CanUpdate },
                { "can_delete", CanDelete }
            };
        }
    }

    internal sealed class ComponentNumberScope
    {
        public const string PersonalType = "personal";
        public const string BusinessAccountType = "business_account";

        public string ScopeType { get; set; }
        public int ScopeId { get; set; }
        public int? BusinessAccountId { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public bool IsActiveCreditSource { get; set; }
        public bool CanManageMembers { get; set; }

        /// <summary>A bejelentkezett felhasználó jogai ebben a scopeban.</summary>
        public ComponentNumberPermissions Permissions { get; set; }

        public bool IsBusiness
        {
            // A business scope needs both the business_account type and an id. A business type
            // without an id is treated as personal, and that check also keeps CreateKey from
            // reading a missing Value through Key.
            get { return ScopeType == BusinessAccountType && BusinessAccountId.HasValue; }
        }

        /// <summary>Stabil kulcs: `personal` vagy `business_account:{id}`.</summary>
        public string Key
        {
            // For example, business account 42 gives "business_account:42", and a personal scope
            // gives "personal".
            get { return CreateKey(IsBusiness, BusinessAccountId); }
        }

        /// <summary>
        /// Azonos logikával képzett kulcs egy hitelforrás-objektumból (pl. az aktív Chat
        /// forrásból).
        /// </summary>
        public static string GetKey(ralroto.Models.Chat.ChatCreditSourceInfo creditSource)
        {
            // Uses the same CreateKey, so a credit source and a scope can be compared by key. A
            // null source gives a null key, which never equals a scope Key because Key is never
            // null.
            return creditSource == null ? null : CreateKey(creditSource.IsBusinessAccount, creditSource.BusinessAccountId);
        }

        private static string CreateKey(bool isBusiness, int? businessAccountId)
        {
            // businessAccountId.Value is read only on the business branch, so callers that pass
            // true must also pass an id.
            return isBusiness ? "business_account:" + businessAccountId.Value : PersonalType;
        }

        /// <summary>
        /// A candidates közül a preferáltat választja (kulccsal), ha van ilyen; ha nincs
        /// `preferredKey`, vagy az nincs a listán, akkor az `IsActiveCreditSource`-ost, végül az
        /// elsőt. A candidates üres → null.
        /// </summary>
        public static ComponentNumberScope GetPreferred(List<ComponentNumberScope> candidates, string preferredKey)
        {
            // With candidates [personal, business_account:5 marked active] and preferredKey
            // "business_account:9", no key matches, so the active business scope 5 is returned. A
            // null preferredKey matches no key and falls through the same way.
            if (candidates == null)
            {
                return null;
            }

            return candidates.FirstOrDefault(scope => scope.Key == preferredKey)
                ?? candidates.FirstOrDefault(scope => scope.IsActiveCreditSource)
                ?? candidates.FirstOrDefault();
        }

        public static ComponentNumberScope FromDictionary(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return null;
            }

            // Any scope_type other than business_account, including a missing one, is normalised
            // to personal. IsBusiness then depends only on business_account_id being present.
            var scopeType = JsonObjectReader.GetString(data, "scope_type");
            return new ComponentNumberScope
            {
                ScopeType = scopeType == BusinessAccountType ? BusinessAccountType : PersonalType,
                ScopeId = JsonObjectReader.GetInt(data, "scope_id"),
                BusinessAccountId = JsonObjectReader.GetNullableInt(data, "business_account_id"),
                Name = JsonObjectReader.GetString(data, "name"),
                Role = JsonObjectReader.GetString(data, "role"),
                IsActiveCreditSource = JsonObjectReader.GetBool(data, "is_active_credit_source"),
                CanManageMembers = JsonObjectReader.GetBool(data, "can_manage_members"),
                Permissions = JsonObjectReader.HasValue(data, "permissions")
                    ? ComponentNumberPermissions.FromDictionary(JsonObjectReader.GetObject(data, "permissions"))
                    : ComponentNumberPermissions.Full()
            };
        }
    }

    internal sealed class ComponentNumberMember
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string Role { get; set; }
        public bool IsActive { get; set; }
        public ComponentNumberPermissions Permissions { get; set; }

        public bool IsManager
        {
            // The compare is exact and case-sensitive, so only the roles "owner" and "manager"
            // count as managers.
            get { return Role == "owner" || Role == "manager"; }
        }

        public static ComponentNumberMember FromDictionary(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return null;
            }

            // User id, name and email come from the nested "user" object. Id, role, activity and
            // permissions are read from the membership object itself, with permissions taken from
            // the component_numbers_permissions key.
            var user = JsonObjectReader.GetObject(data, "user");
            return new ComponentNumberMember
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                UserId = JsonObjectReader.GetInt(user, "id"),
                UserName = JsonObjectReader.GetString(user, "name"),
                UserEmail = JsonObjectReader.GetString(user, "email"),
                Role = JsonObjectReader.GetString(data, "role"),
                IsActive = JsonObjectReader.GetBool(data, "is_active"),
                Permissions = ComponentNumberPermissions.FromDictionary(JsonObjectReader.GetObject(data, "component_numbers_permissions"))
            };
        }
    }
}
