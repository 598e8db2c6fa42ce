/*
 * Maps a catalog response into SolidWorksMaterial model objects, after that response has been
 * deserialized into nested dictionaries and object arrays. ParseCatalog reads the top-level
 * groups, purposes and pagination and then each entry of "materials". Each material is assembled
 * from its own fields and from nested objects: group, purposes, properties, source, heat treatment
 * states and analogues. Every value is fetched through JsonObjectReader. This class only chooses
 * the keys and decides which results become null, get trimmed or get clamped.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Materials;
using ralroto.Services.Chat;

namespace ralroto.Services.Materials
{
    internal sealed class SolidWorksMaterialApiParser
    {
        /// <summary>
        /// Catalog-level groups and purposes are read with the same helpers that read a single
        /// material's group and purposes, so both levels produce identical shapes.
        /// </summary>
        public SolidWorksMaterialCatalog ParseCatalog(Dictionary<string, object> data)
        {
            var result = new SolidWorksMaterialCatalog
            {
                Groups = ReadGroups(JsonObjectReader.GetObjectList(data, "groups")),
                Purposes = ReadPurposes(JsonObjectReader.GetObjectList(data, "purposes")),
                Pagination = ReadPagination(JsonObjectReader.GetObject(data, "pagination"))
            };
            // Materials are appended in response order. The order of the list is therefore the
            // order the server sent.
            foreach (var value in JsonObjectReader.GetObjectList(data, "materials"))
            {
                result.Materials.Add(ReadMaterial(value));
            }
            return result;
        }

        private static SolidWorksMaterial ReadMaterial(Dictionary<string, object> data)
        {
            // Only MaterialModel and Units come from the nested "solidworks" object. Every other
            // field, including properties, is read from the top level of the material.
            var sw = JsonObjectReader.GetObject(data, "solidworks");
            return new SolidWorksMaterial
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Code = JsonObjectReader.GetString(data, "code"),
                Group = ReadGroup(JsonObjectReader.GetObject(data, "group")),
                Name = JsonObjectReader.GetString(data, "name"),
                DefaultName = JsonObjectReader.GetString(data, "default_name"),
                Designation = JsonObjectReader.GetString(data, "designation"),
                Standards = JsonObjectReader.GetStringList(data, "standards"),
                DesignationKey = JsonObjectReader.GetString(data, "designation_key"),
                AlternativeDesignations = JsonObjectReader.GetStringList(data, "alternative_designations"),
                Description = JsonObjectReader.GetString(data, "description"),
                DefaultDescription = JsonObjectReader.GetString(data, "default_description"),
                Condition = JsonObjectReader.GetString(data, "condition"),
                ConditionKey = JsonObjectReader.GetString(data, "condition_key"),
                DefaultCondition = JsonObjectReader.GetString(data, "default_condition"),
                Hardness = JsonObjectReader.GetString(data, "hardness"),
                Purposes = ReadPurposes(JsonObjectReader.GetObjectList(data, "purposes")),
                MaterialModel = JsonObjectReader.GetString(sw, "material_model"),
                Units = JsonObjectReader.GetString(sw, "units"),
                Properties = ReadProperties(JsonObjectReader.GetObject(data, "properties")),
                Source = ReadSource(JsonObjectReader.GetObject(data, "source")),
                Notes = JsonObjectReader.GetString(data, "notes"),
                HeatTreatmentStates = ReadStates(JsonObjectReader.GetObjectList(data, "heat_treatment_states")),
                Analogues = ReadAnalogues(data)
            };
        }

        /// <summary>
        /// Reads analogues straight from the raw dictionary rather than through JsonObjectReader,
        /// so it can tell an array apart from anything else.
        /// </summary>
        private static List<SolidWorksMaterialAnalogue> ReadAnalogues(Dictionary<string, object> material)
        {
            object value;
            material.TryGetValue("analogues", out value);
            object[] analoguesData = value as object[];
            // The result is null rather than empty when "analogues" is missing or is not an array.
            // It is also null when the material's "is_locked" flag is true, even if analogues were
            // sent.
            if (analoguesData == null || JsonObjectReader.GetBool(material, "is_locked")) return null;
            return JsonObjectReader.ToObjectList(analoguesData).ConvertAll(ReadAnalogue);
        }

        private static SolidWorksMaterialAnalogue ReadAnalogue(Dictionary<string, object> data)
        {
            var equivalence = JsonObjectReader.GetObject(data, "equivalence");
            return new SolidWorksMaterialAnalogue
            {
                Code = JsonObjectReader.GetString(data, "code").Trim(),
                Name = JsonObjectReader.GetString(data, "name"),
                DefaultName = JsonObjectReader.GetString(data, "default_name"),
                Designation = JsonObjectReader.GetString(data, "designation"),
                Standards = JsonObjectReader.GetStringList(data, "standards"),
                EquivalenceCode = JsonObjectReader.GetString(equivalence, "code").Trim(),
                EquivalenceName = JsonObjectReader.GetString(equivalence, "name"),
                Notes = JsonObjectReader.GetString(data, "notes")
            };
        }

        private static List<SolidWorksMaterialState> ReadStates(List<Dictionary<string, object>> items)
        {
            var result = new List<SolidWorksMaterialState>();
            foreach (var item in items) result.Add(ReadState(item));
            return result;
        }

        private static SolidWorksMaterialState ReadState(Dictionary<string, object> data)
        {
            var properties = JsonObjectReader.GetObject(data, "properties");
            return new SolidWorksMaterialState
            {
                ConditionKey = JsonObjectReader.GetString(data, "condition_key").Trim(),
                ConditionCode = JsonObjectReader.GetString(data, "condition_code").Trim(),
                Condition = JsonObjectReader.GetString(data, "condition"),
                DefaultCondition = JsonObjectReader.GetString(data, "default_condition"),
                Hardness = JsonObjectReader.GetString(data, "hardness"),
                Properties = properties.Count == 0 ? null : ReadProperties(properties)
            };
        }

        /// <summary>
        /// Reads twelve named properties from the properties object. Damping comes from the
        /// "material_damping_ratio" key. Elongation is read here but is not turned into a library
        /// property by the import service.
        /// </summary>
        private static SolidWorksMaterialProperties ReadProperties(Dictionary<string, object> data)
        {
            return new SolidWorksMaterialProperties
            {
                ElasticModulus = ReadProperty(data, "elastic_modulus"),
                PoissonsRatio = ReadProperty(data, "poissons_ratio"),
                ShearModulus = ReadProperty(data, "shear_modulus"),
                MassDensity = ReadProperty(data, "mass_density"),
                TensileStrength = ReadProperty(data, "tensile_strength"),
                CompressiveStrength = ReadProperty(data, "compressive_strength"),
                YieldStrength = ReadProperty(data, "yield_strength"),
                ThermalExpansionCoefficient = ReadProperty(data, "thermal_expansion_coefficient"),
                ThermalConductivity = ReadProperty(data, "thermal_conductivity"),
                SpecificHeat = ReadProperty(data, "specific_heat"),
                Damping = ReadProperty(data, "material_damping_ratio"),
                Elongation = ReadProperty(data, "elongation")
            };
        }

        /// <summary>
        /// Each property key holds an object with "value" and "unit". Value is nullable, so a
        /// missing number stays null, and the import service's AddProperty then skips that
        /// property.
        /// </summary>
        private static SolidWorksMaterialPropertyValue ReadProperty(Dictionary<string, object> properties, string key)
        {
            var value = JsonObjectReader.GetObject(properties, key);
            return new SolidWorksMaterialPropertyValue
            {
                Value = JsonObjectReader.GetNullableDouble(value, "value"),
                Unit = JsonObjectReader.GetString(value, "unit")
            };
        }

        private static List<SolidWorksMaterialGroup> ReadGroups(List<Dictionary<string, object>> items)
        {
            var result = new List<SolidWorksMaterialGroup>();
            foreach (var item in items) result.Add(ReadGroup(item));
            return result;
        }

        /// <summary>
        /// Used both for the catalog's group list and for each material's own "group" object.
        /// </summary>
        private static SolidWorksMaterialGroup ReadGroup(Dictionary<string, object> data)
        {
            return new SolidWorksMaterialGroup
            {
                Code = JsonObjectReader.GetString(data, "code"),
                Name = JsonObjectReader.GetString(data, "name"),
                DefaultName = JsonObjectReader.GetString(data, "default_name")
            };
        }

        /// <summary>
        /// Purposes carry only a code and a name. Unlike groups, they have no default name.
        /// </summary>
        private static List<SolidWorksMaterialPurpose> ReadPurposes(List<Dictionary<string, object>> items)
        {
            var result = new List<SolidWorksMaterialPurpose>();
            foreach (var item in items)
            {
                result.Add(new SolidWorksMaterialPurpose
                {
                    Code = JsonObjectReader.GetString(item, "code"),
                    Name = JsonObjectReader.GetString(item, "name")
                });
            }
            return result;
        }

        private static SolidWorksMaterialSource ReadSource(Dictionary<string, object> data)
        {
            return new SolidWorksMaterialSource
            {
                Label = JsonObjectReader.GetString(data, "label"),
                Urls = JsonObjectReader.GetStringList(data, "urls")
            };
        }

        /// <summary>
        /// Current page, page size and total are copied as read.
        /// </summary>
        private static SolidWorksMaterialPagination ReadPagination(Dictionary<string, object> data)
        {
            return new SolidWorksMaterialPagination
            {
                CurrentPage = JsonObjectReader.GetInt(data, "current_page"),
                PerPage = JsonObjectReader.GetInt(data, "per_page"),
                Total = JsonObjectReader.GetInt(data, "total"),
                LastPage = Math.Max(1, JsonObjectReader.GetInt(data, "last_page"))
            };
        }
    }
}
