/*
 * Reads and edits a material library held as an XML tree, turning its classification and material
 * elements into model objects and writing model changes back. Callers get a document from
 * CreateDocument or Load, pass it to the query or edit methods, and save it themselves; the
 * service keeps no state of its own between calls. Edits go through ApplyMutation, which validates
 * the request, finds or creates the category and material, rewrites the material's child elements,
 * then validates the whole document again before reading the result back. Element lookups match on
 * local name only, so elements with and without a namespace are found alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
    /// <summary>
    /// Every member works on the XDocument passed in, and the only fields are static read-only
    /// tables, so one instance can serve any number of documents.
    /// </summary>
    internal sealed class MaterialLibraryXmlService
    {
        /// <summary>
        /// The material namespace is used for the root element and its mstns prefix; the color
        /// namespace is used for the Optical element written under swatchcolor.
        /// </summary>
        private static readonly XNamespace MaterialNamespace = "http://www.solidworks.com/sldmaterials";
        private static readonly XNamespace ColorNamespace = "http://www.solidworks.com/sldcolorswatch";
        /// <summary>
        /// Used only to declare the xsi prefix and the schemaLocation attribute on a new root.
        /// </summary>
        private static readonly XNamespace SchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Known physical property codes, in the order they are written inside physicalproperties;
        /// a code's index here is its sort key in SortPhysicalProperties.
        /// </summary>
        private static readonly string[] PropertyOrder =
        {
            "EX", "EY", "EZ", "NUXY", "NUYZ", "NUXZ", "GXZ", "GYZ", "GXY",
            "ALPX", "ALPY", "ALPZ", "DENS", "KX", "KY", "KZ", "C",
            "SIGXT", "SIGYT", "SIGXC", "SIGYC", "SIGYLD", "SIGXY",
            "MC11", "MC12", "MC13", "MC14", "MC15", "MC16",
            "MC22", "MC23", "MC24", "MC25", "MC26",
            "MC33", "MC34", "MC35", "MC36", "MC44", "MC45", "MC46", "MC55", "MC56", "MC66",
            "ETAN", "COHESN", "FRCANG", "MOONEY_A", "MOONEY_B", "MOONEY_C", "MOONEY_D", "MOONEY_E", "MOONEY_F",
            "ALPH1", "ALPH2", "ALPH3", "ALPH4", "MU1", "MU2", "MU3", "MU4",
            "G1", "G2", "G3", "G4", "G5", "G6", "G7", "G8", "TAUG1", "TAUG2", "TAUG3", "TAUG4", "TAUG5", "TAUG6", "TAUG7", "TAUG8",
            "K1", "K2", "K3", "K4", "K5", "K6", "K7", "K8", "TAUK1", "TAUK2", "TAUK3", "TAUK4", "TAUK5", "TAUK6", "TAUK7", "TAUK8",
            "REFTEMP", "VC1", "VC2", "VISC", "BETA", "GAMMA", "CREEPCONST1", "CREEPCONST2", "CREEPCONST3", "CREEPCONST4",
            "CREEPCONST5", "CREEPCONST6", "CREEPCONST7", "CREEPTC", "RK",
            "SIGT_S1", "SIGT_F1", "SIGT_S2", "SIGT_F2", "SIGC_S1", "SIGC_F1", "SIGC_S2", "SIGC_F2", "EUL", "BETAT_1", "BETAT_2", "BETAC_1", "BETAC_2", "MDAMP"
        };
        /// <summary>
        /// The same codes as a set for membership checks; the ordinal comparer makes it
        /// case-sensitive, so "DENS" is accepted and "dens" is rejected.
        /// </summary>
        private static readonly HashSet<string> SupportedProperties = new HashSet<string>(PropertyOrder, StringComparer.Ordinal);
        /// <summary>
        /// Marks a custom prop element as a material source; a 1-based index follows the trailing
        /// space, giving names such as "RALROTO Source 2".
        /// </summary>
        private const string SourcePrefix = "RALROTO Source ";

        /// <summary>
        /// Builds an empty library: a root in the material namespace that declares three prefixes,
        /// a schema location and a version, plus one default curve. The curve matters because
        /// ValidateDocument fails any library whose first curves element has fewer than two points.
        /// </summary>
        public XDocument CreateDocument()
        {
            XElement materials = new XElement(MaterialNamespace + "materials",
                new XAttribute(XNamespace.Xmlns + "mstns", MaterialNamespace),
                new XAttribute(XNamespace.Xmlns + "xsi", SchemaInstanceNamespace),
                new XAttribute(XNamespace.Xmlns + "sldcolorswatch", ColorNamespace),
                new XAttribute(SchemaInstanceNamespace + "schemaLocation", MaterialNamespace.NamespaceName + " sldmaterials.xsd"),
                new XAttribute("version", "2008.03"),
                CreateDefaultCurve());
            return new XDocument(new XDeclaration("1.0", "utf-8", null), materials);
        }

        public XDocument Load(string filePath)
        {
            // Whitespace text nodes from the file are kept, but editing a material's properties or
            // swatch rebuilds those elements without them.
            return XDocument.Load(filePath, LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// Returns every classification in depth-first pre-order, each parent before its children,
        /// with slash-joined paths.
        /// </summary>
        public List<MaterialCategoryInfo> GetCategories(XDocument document)
        {
            List<MaterialCategoryInfo> result = new List<MaterialCategoryInfo>();
            foreach (XElement child in GetChildren(document.Root, "classification"))
            {
                // Top-level categories start from an empty parent path, so their path is just
                // their name.
                AddCategoryInfo(child, "", result);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when the path names no category, including an empty path, which
        /// FindCategory treats as not found. Only direct material children are read, each tagged
        /// with the normalized path, so " Metals\Steel/ " is reported as "Metals/Steel".
        /// </summary>
        public List<MaterialInfo> GetMaterials(XDocument document, string categoryPath)
        {
            XElement category = FindCategory(document, categoryPath);
            if (category == null)
            {
                return new List<MaterialInfo>();
            }
            return GetChildren(category, "material")
                .Select(material => ReadMaterial(material, NormalizePath(categoryPath)))
                .ToList();
        }

        /// <summary>
        /// Matches names case-insensitively and returns the first hit, or null when the material or
        /// its category is missing; all materials of the category are read in full before matching.
        /// </summary>
        public MaterialInfo GetMaterial(XDocument document, string categoryPath, string materialName)
        {
            return GetMaterials(document, categoryPath)
                .FirstOrDefault(material => string.Equals(material.Name, materialName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates or updates one material and returns it as read back from the tree; error is ""
        /// on success and a message otherwise, with materialCreated true only when a new element
        /// was added.
        /// </summary>
        public MaterialInfo ApplyMutation(XDocument document, MaterialLibraryMutation mutation, out bool materialCreated, out string error)
        {
            materialCreated = false;
            // The request is checked before anything in the document is touched, so a rejected
            // request leaves the tree unchanged.
            error = ValidateMutation(mutation);
            if (error.Length > 0)
            {
                return null;
            }
            // Missing category levels are created here, before the material lookup.
            XElement category = EnsureCategory(document, mutation.CategoryPath);
            // A blank ExistingMaterialName, or one with no match in the category, leads to a new
            // material unless the request demands an existing one.
            XElement material = FindMaterial(category, mutation.ExistingMaterialName);
            if (material == null)
            {
                material = CreateNewMaterial(document, category, mutation, out error);
                if (material == null)
                {
                    return null;
                }
                materialCreated = true;
            }
            // New and existing materials both pass through UpdateMaterial, so a new element
            // receives its properties, appearance and default shader here.
            UpdateMaterial(material, mutation);
            // Whole-document checks catch clashes that the edit itself caused, such as renaming a
            // material to "steel" where "Steel" already sits in the category. On failure the
            // caller gets null and the message, while the edits made above stay in the document.
            error = ValidateDocument(document);
            if (error.Length != 0)
            {
                return null;
            }
            return ReadMaterial(material, NormalizePath(mutation.CategoryPath));
        }

        /// <summary>
        /// Sets error and returns null when the request demands an existing material; otherwise
        /// appends a bare material at the end of the category and leaves the rest to
        /// UpdateMaterial.
        /// </summary>
        private static XElement CreateNewMaterial(XDocument document, XElement category, MaterialLibraryMutation mutation, out string error)
        {
            error = "";
            if (mutation.RequireExisting)
            {
                error = "Material was not found in the selected category.";
                return null;
            }
            XElement material = CreateMaterial(document, mutation.Material);
            category.Add(material);
            return material;
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first message, or "" when all pass;
        /// null property and source lists count as empty.
        /// </summary>
        private static string ValidateMutation(MaterialLibraryMutation mutation)
        {
            if (mutation == null || mutation.Material == null)
            {
                return "Material data is required.";
            }
            if (string.IsNullOrWhiteSpace(mutation.CategoryPath))
            {
                return "Category path is required.";
            }
            if (string.IsNullOrWhiteSpace(mutation.Material.Name))
            {
                return "Material name is required.";
            }
            if (!IsSafePath(mutation.CategoryPath))
            {
                return "Category path contains invalid characters.";
            }
            foreach (MaterialPhysicalProperty property in mutation.Material.PhysicalProperties ?? new List<MaterialPhysicalProperty>())
            {
                string error = ValidateProperty(property);
                if (error.Length > 0)
                {
                    return error;
                }
            }
            string appearanceError = ValidateAppearance(mutation.Material.Appearance);
            if (appearanceError.Length > 0)
            {
                return appearanceError;
            }
            string hatchError = ValidateHatch(mutation.Material.Hatch);
            if (hatchError.Length > 0)
            {
                return hatchError;
            }
            return ValidateSources(mutation.Material.Sources);
        }

        /// <summary>
        /// Values must parse as invariant floating-point text: "7850" and "7.85E3" pass, while
        /// "1,5" fails because the Float style allows no thousands separator. "NaN" and "Infinity"
        /// parse but are rejected, and a density of zero or below is refused.
        /// </summary>
        private static string ValidateProperty(MaterialPhysicalProperty property)
        {
            if (property == null || !SupportedProperties.Contains(property.Code ?? ""))
            {
                return "Physical property code is not supported.";
            }
            double value;
            if (!double.TryParse(property.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
                double.IsNaN(value) || double.IsInfinity(value))
            {
                return "Physical property '" + property.Code + "' must be a finite invariant number.";
            }
            if (property.Code == "DENS" && value <= 0)
            {
                return "Mass density must be greater than zero.";
            }
            return "";
        }

        /// <summary>
        /// A null appearance is valid and leaves the material's swatch untouched on update.
        /// </summary>
        private static string ValidateAppearance(MaterialAppearance appearance)
        {
            if (appearance == null)
            {
                return "";
            }
            if (!IsByte(appearance.Red) || !IsByte(appearance.Green) || !IsByte(appearance.Blue))
            {
                return "Material color components must be between 0 and 255.";
            }
            double[] values = {
                appearance.Ambient,
                appearance.Transparency,
                appearance.Diffuse,
                appearance.Specularity,
                appearance.Shininess,
                appearance.Emission
            };
            // Each optical value must be finite and lie in 0 to 1, bounds included.
            if (!values.All(IsUnitValue))
            {
                return "Material optical values must be finite numbers between 0 and 1.";
            }
            return "";
        }

        private static bool IsByte(int value)
        {
            return value >= 0 && value <= 255;
        }

        private static bool IsUnitValue(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0 && value <= 1;
        }

        /// <summary>
        /// A null hatch is valid and leaves the xhatch element as it is; the angle may be any
        /// finite number, including a negative one, while the scale must be strictly positive.
        /// </summary>
        private static string ValidateHatch(MaterialHatch hatch)
        {
            if (hatch == null)
            {
                return "";
            }
            if (string.IsNullOrWhiteSpace(hatch.Name))
            {
                return "Hatch name is required.";
            }
            if (double.IsNaN(hatch.Angle) || double.IsInfinity(hatch.Angle))
            {
                return "Hatch angle must be a finite number.";
            }
            if (double.IsNaN(hatch.Scale) || double.IsInfinity(hatch.Scale) || hatch.Scale <= 0)
            {
                return "Hatch scale must be a finite number greater than zero.";
            }
            return "";
        }

        /// <summary>
        /// A null entry fails the whole list. A blank URL is allowed, but any other value must
        /// parse as an absolute address with the http or https scheme, so a relative path such as
        /// "docs/a.html" is rejected.
        /// </summary>
        private static string ValidateSources(List<MaterialSource> sources)
        {
            foreach (MaterialSource source in sources ?? new List<MaterialSource>())
            {
                if (source == null)
                {
                    return "Material source data is invalid.";
                }
                Uri uri;
                if (!string.IsNullOrWhiteSpace(source.Url) &&
                    (!Uri.TryCreate(source.Url, UriKind.Absolute, out uri) ||
                     (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)))
                {
                    return "Material source URL must be an absolute HTTP(S) address when provided.";
                }
            }
            return "";
        }

        /// <summary>
        /// Empty segments from doubled slashes are already dropped by GetPathParts, so
        /// "Metals//Steel" passes, but a space-only segment as in "Metals/ /Steel" trims to "" and
        /// fails.
        /// </summary>
        private static bool IsSafePath(string categoryPath)
        {
            return GetPathParts(categoryPath).All(part => part.Length > 0 && part.IndexOfAny(new[] { '<', '>', ':', '"', '|' }) < 0);
        }

        /// <summary>
        /// Only the trimmed name and a fresh matid are written here. The id is computed before the
        /// element joins the tree, so it is one above the highest numeric id already present.
        /// </summary>
        private static XElement CreateMaterial(XDocument document, MaterialInfo material)
        {
            return new XElement("material",
                new XAttribute("name", material.Name.Trim()),
                new XAttribute("matid", GetNextMaterialId(document)));
        }

        /// <summary>
        /// Returns the deleted materials' names as stored in the file, which may differ in case
        /// from the request. With a missing category every requested name lands in notFoundNames,
        /// and a name requested twice is deleted once and then reported as not found. The document
        /// is not validated afterwards.
        /// </summary>
        public List<string> DeleteMaterials(XDocument document, string categoryPath, IEnumerable<string> materialNames, out List<string> notFoundNames)
        {
            List<string> deletedNames = new List<string>();
            notFoundNames = new List<string>();
            XElement category = FindCategory(document, categoryPath);
            foreach (string materialName in materialNames ?? Enumerable.Empty<string>())
            {
                XElement material = FindMaterial(category, materialName);
                if (material == null)
                {
                    notFoundNames.Add(materialName);
                    continue;
                }
                deletedNames.Add(GetAttribute(material, "name"));
                material.Remove();
            }
            return deletedNames;
        }

        /// <summary>
        /// A null description keeps the stored one while "" clears it, and a null appearance, hatch
        /// or source list keeps the existing element.
        /// </summary>
        private static void UpdateMaterial(XElement material, MaterialLibraryMutation mutation)
        {
            MaterialInfo item = mutation.Material;
            material.SetAttributeValue("name", item.Name.Trim());
            if (item.Description != null)
            {
                material.SetAttributeValue("description", item.Description.Trim());
            }
            // The properties element is placed first among the material's children when it has to
            // be created.
            UpdatePhysicalProperties(material, item.PhysicalProperties, mutation.ReplacePhysicalProperties);
            if (item.Appearance != null)
            {
                UpdateAppearance(material, item.Appearance);
            }
            if (item.Hatch != null)
            {
                UpdateHatch(material, item.Hatch);
            }
            if (item.Sources != null)
            {
                UpdateSources(material, item.Sources, mutation.ReplaceSources);
            }
            // Runs on every update, so even a material that already existed gains a default shader
            // if it had none.
            EnsureShader(material);
        }

        /// <summary>
        /// A null list changes nothing. An empty list removes the whole element only when replace
        /// is set, and otherwise changes nothing. A non-empty list either overwrites the element's
        /// contents or merges into them by code.
        /// </summary>
        private static void UpdatePhysicalProperties(XElement material, List<MaterialPhysicalProperty> updates, bool replace)
        {
            if (updates == null)
            {
                return;
            }

            XElement properties = GetChild(material, "physicalproperties");
            if (updates.Count == 0)
            {
                if (replace && properties != null)
                {
                    properties.Remove();
                }
                return;
            }
            if (properties == null)
            {
                properties = new XElement("physicalproperties");
                material.AddFirst(properties);
            }
            if (replace)
            {
                // Replace clears every child, including codes that are absent from the update
                // list.
                properties.RemoveNodes();
            }
            foreach (MaterialPhysicalProperty update in updates)
            {
                // In merge mode an existing element of the same code is reused, so any attributes
                // other than displayname and value survive.
                XElement element = GetChild(properties, update.Code);
                if (element == null)
                {
                    element = new XElement(update.Code);
                    properties.Add(element);
                }
                element.SetAttributeValue("displayname", GetDisplayName(update));
                // The value has already passed ValidateProperty, so parsing it again cannot fail
                // here.
                element.SetAttributeValue("value", NormalizeNumber(update.Value));
            }
            SortPhysicalProperties(properties);
        }

        private static string GetDisplayName(MaterialPhysicalProperty property)
        {
            if (!string.IsNullOrWhiteSpace(property.DisplayName))
            {
                return property.DisplayName.Trim();
            }
            return property.Code;
        }

        /// <summary>
        /// Rewrites a validated number in round-trip invariant form, so "7.85E3" is stored as
        /// "7850" and "0.30" as "0.3".
        /// </summary>
        private static string NormalizeNumber(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)
                .ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// OrderBy is stable, so codes missing from PropertyOrder sort to the end in their existing
        /// relative order. ReplaceNodes with only the elements drops any text or comment nodes
        /// inside the properties element.
        /// </summary>
        private static void SortPhysicalProperties(XElement properties)
        {
            List<XElement> ordered = properties.Elements()
                .OrderBy(element => GetPropertyOrder(element.Name.LocalName))
                .ToList();
            properties.ReplaceNodes(ordered);
        }

        private static int GetPropertyOrder(string code)
        {
            int index = Array.IndexOf(PropertyOrder, code);
            // Unknown codes get the largest possible key, which places them after every known
            // code.
            return index < 0 ? int.MaxValue : index;
        }

        /// <summary>
        /// Sets the RGB attribute and replaces whatever children the swatch had with a single
        /// Optical element.
        /// </summary>
        private static void UpdateAppearance(XElement material, MaterialAppearance appearance)
        {
            XElement swatch = GetChild(material, "swatchcolor");
            if (swatch == null)
            {
                swatch = new XElement("swatchcolor");
                material.Add(swatch);
            }
            swatch.SetAttributeValue("RGB", GetRgbHex(appearance));
            swatch.RemoveNodes();
            swatch.Add(CreateOpticalElement(appearance));
        }

        private static XElement CreateOpticalElement(MaterialAppearance appearance)
        {
            return new XElement(ColorNamespace + "Optical",
                new XAttribute("Ambient", FormatDouble(appearance.Ambient)),
                new XAttribute("Transparency", FormatDouble(appearance.Transparency)),
                new XAttribute("Diffuse", FormatDouble(appearance.Diffuse)),
                new XAttribute("Specularity", FormatDouble(appearance.Specularity)),
                new XAttribute("Shininess", FormatDouble(appearance.Shininess)),
                new XAttribute("Emission", FormatDouble(appearance.Emission)));
        }

        /// <summary>
        /// Each component becomes two uppercase hex digits, so 255, 128, 0 gives "FF8000";
        /// validation keeps components within 0 to 255, so the result is always six characters.
        /// </summary>
        private static string GetRgbHex(MaterialAppearance appearance)
        {
            return appearance.Red.ToString("X2") + appearance.Green.ToString("X2") + appearance.Blue.ToString("X2");
        }

        private static string FormatDouble(double value)
        {
            // Round-trip format with the invariant culture, so the decimal separator is always '.'
            // whatever the machine's culture.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the name, angle and scale attributes are set; other attributes on an existing
        /// xhatch stay.
        /// </summary>
        private static void UpdateHatch(XElement material, MaterialHatch hatch)
        {
            XElement xhatch = GetChild(material, "xhatch");
            if (xhatch == null)
            {
                xhatch = new XElement("xhatch");
                material.Add(xhatch);
            }
            xhatch.SetAttributeValue("name", hatch.Name ?? "");
            xhatch.SetAttributeValue("angle", FormatDouble(hatch.Angle));
            xhatch.SetAttributeValue("scale", FormatDouble(hatch.Scale));
        }

        /// <summary>
        /// Adds a shaders element holding a defaultplastic cgshader2 when either one is missing,
        /// and never changes a shader that is already there.
        /// </summary>
        private static void EnsureShader(XElement material)
        {
            XElement shaders = GetChild(material, "shaders");
            if (shaders == null)
            {
                shaders = new XElement("shaders");
                material.Add(shaders);
            }
            if (GetChild(shaders, "cgshader2") == null)
            {
                shaders.Add(new XElement("cgshader2", new XAttribute("name", "defaultplastic")));
            }
        }

        /// <summary>
        /// Replace removes only the source-marked props, so other custom props stay. Numbering
        /// continues from the count of source props left: two existing sources plus one new one
        /// yield "RALROTO Source 3".
        /// </summary>
        private static void UpdateSources(XElement material, List<MaterialSource> sources, bool replace)
        {
            XElement custom = GetChild(material, "custom");
            if (custom == null)
            {
                custom = new XElement("custom");
                material.Add(custom);
            }
            if (replace)
            {
                custom.Elements().Where(IsSourceProperty).Remove();
            }
            int sourceIndex = custom.Elements().Count(IsSourceProperty) + 1;
            foreach (MaterialSource source in sources)
            {
                custom.Add(CreateSourceProperty(source, sourceIndex));
                sourceIndex++;
            }
        }

        /// <summary>
        /// Title goes to description, Url to value and RetrievedAt to units; ReadSources maps them
        /// back the same way. A null source writes three empty attributes.
        /// </summary>
        private static XElement CreateSourceProperty(MaterialSource source, int index)
        {
            return new XElement("prop",
                new XAttribute("name", SourcePrefix + index.ToString()),
                new XAttribute("description", source != null ? source.Title ?? "" : ""),
                new XAttribute("value", source != null ? source.Url ?? "" : ""),
                new XAttribute("units", source != null ? source.RetrievedAt ?? "" : ""));
        }

        private static bool IsSourceProperty(XElement element)
        {
            return element.Name.LocalName == "prop" && GetAttribute(element, "name").StartsWith(SourcePrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Missing attributes come back as "", not null.
        /// </summary>
        private static MaterialInfo ReadMaterial(XElement element, string categoryPath)
        {
            return new MaterialInfo
            {
                Name = GetAttribute(element, "name"),
                Description = GetAttribute(element, "description"),
                CategoryPath = categoryPath,
                MaterialId = GetAttribute(element, "matid"),
                PhysicalProperties = ReadProperties(element),
                Appearance = ReadAppearance(element),
                Hatch = ReadHatch(element),
                Sources = ReadSources(element)
            };
        }

        /// <summary>
        /// Only supported codes are returned, but unknown property elements stay in the XML and are
        /// kept by merge-mode updates.
        /// </summary>
        private static List<MaterialPhysicalProperty> ReadProperties(XElement material)
        {
            XElement properties = GetChild(material, "physicalproperties");
            if (properties == null)
            {
                return new List<MaterialPhysicalProperty>();
            }
            return properties.Elements()
                .Where(element => SupportedProperties.Contains(element.Name.LocalName))
                .Select(element => new MaterialPhysicalProperty
                {
                    Code = element.Name.LocalName,
                    DisplayName = GetAttribute(element, "displayname"),
                    Value = GetAttribute(element, "value")
                })
                .ToList();
        }

        /// <summary>
        /// Returns null when there is no swatch or when RGB is not exactly six hex digits. "FF8000"
        /// parses to 16744448, and the shifts and masks give red 255, green 128 and blue 0.
        /// </summary>
        private static MaterialAppearance ReadAppearance(XElement material)
        {
            XElement swatch = GetChild(material, "swatchcolor");
            string rgb = GetAttribute(swatch, "RGB");
            if (swatch == null || rgb.Length != 6)
            {
                return null;
            }
            MaterialAppearance result = MaterialAppearance.CreateDefault();
            int rgbValue;
            if (!int.TryParse(rgb, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgbValue))
            {
                return null;
            }
            result.Red = (rgbValue >> 16) & 255;
            result.Green = (rgbValue >> 8) & 255;
            result.Blue = rgbValue & 255;
            // The first child element is used whatever its name or namespace; any optical
            // attribute that is missing or fails to parse keeps the value from CreateDefault.
            ApplyOpticalValues(result, swatch.Elements().FirstOrDefault());
            return result;
        }

        private static void ApplyOpticalValues(MaterialAppearance result, XElement optical)
        {
            if (optical == null)
            {
                return;
            }
            result.Ambient = GetDouble(optical, "Ambient", result.Ambient);
            result.Transparency = GetDouble(optical, "Transparency", result.Transparency);
            result.Diffuse = GetDouble(optical, "Diffuse", result.Diffuse);
            result.Specularity = GetDouble(optical, "Specularity", result.Specularity);
            result.Shininess = GetDouble(optical, "Shininess", result.Shininess);
            result.Emission = GetDouble(optical, "Emission", result.Emission);
        }

        /// <summary>
        /// Returns null when there is no xhatch; a missing or unparsable angle reads as 0 and a
        /// scale as 1.
        /// </summary>
        private static MaterialHatch ReadHatch(XElement material)
        {
            XElement xhatch = GetChild(material, "xhatch");
            if (xhatch == null)
            {
                return null;
            }
            return new MaterialHatch
            {
                Name = GetAttribute(xhatch, "name"),
                Angle = GetDouble(xhatch, "angle", 0),
                Scale = GetDouble(xhatch, "scale", 1)
            };
        }

        /// <summary>
        /// Returns the source props in document order, not in the order of their numeric suffix.
        /// </summary>
        private static List<MaterialSource> ReadSources(XElement material)
        {
            XElement custom = GetChild(material, "custom");
            if (custom == null)
            {
                return new List<MaterialSource>();
            }
            return custom.Elements()
                .Where(IsSourceProperty)
                .Select(element => new MaterialSource
                {
                    Title = GetAttribute(element, "description"),
                    Url = GetAttribute(element, "value"),
                    RetrievedAt = GetAttribute(element, "units")
                })
                .ToList();
        }

        /// <summary>
        /// Recurses through nested classifications: "Metals" holding "Steel" yields the paths
        /// "Metals" and "Metals/Steel". MaterialCount counts direct material children only, not
        /// those in subcategories.
        /// </summary>
        private static void AddCategoryInfo(XElement category, string parentPath, List<MaterialCategoryInfo> categories)
        {
            string name = GetAttribute(category, "name");
            string path = parentPath.Length == 0 ? name : parentPath + "/" + name;
            categories.Add(new MaterialCategoryInfo { Name = name, Path = path, MaterialCount = GetChildren(category, "material").Count() });
            foreach (XElement child in GetChildren(category, "classification"))
            {
                AddCategoryInfo(child, path, categories);
            }
        }

        /// <summary>
        /// Walks the path from the root, matching names case-insensitively, and appends any missing
        /// level as a new classification. A path with no parts returns the root itself, which
        /// ValidateMutation prevents by requiring a non-blank path.
        /// </summary>
        private static XElement EnsureCategory(XDocument document, string categoryPath)
        {
            XElement current = document.Root;
            foreach (string part in GetPathParts(categoryPath))
            {
                XElement child = GetChildren(current, "classification")
                    .FirstOrDefault(item => string.Equals(GetAttribute(item, "name"), part, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    child = new XElement("classification", new XAttribute("name", part));
                    current.Add(child);
                }
                current = child;
            }
            return current;
        }

        /// <summary>
        /// Returns null as soon as any level is missing. The final check also returns null for a
        /// path with no parts, so the root is never treated as a category.
        /// </summary>
        private static XElement FindCategory(XDocument document, string categoryPath)
        {
            XElement current = document == null ? null : document.Root;
            foreach (string part in GetPathParts(categoryPath))
            {
                current = GetChildren(current, "classification")
                    .FirstOrDefault(item => string.Equals(GetAttribute(item, "name"), part, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                {
                    return null;
                }
            }
            return ReferenceEquals(current, document.Root) ? null : current;
        }

        /// <summary>
        /// Returns null for a missing category or a blank name; otherwise returns the first
        /// material whose name matches case-insensitively.
        /// </summary>
        private static XElement FindMaterial(XElement category, string name)
        {
            if (category == null || string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            return GetChildren(category, "material")
                .FirstOrDefault(material => string.Equals(GetAttribute(material, "name"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Backslashes count as separators, empty segments are dropped and each part is trimmed: "
        /// Metals\ Steel //" becomes ["Metals", "Steel"].
        /// </summary>
        private static string[] GetPathParts(string categoryPath)
        {
            return (categoryPath ?? "")
                .Replace('\\', '/')
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .ToArray();
        }

        private static string NormalizePath(string categoryPath)
        {
            return string.Join("/", GetPathParts(categoryPath));
        }

        /// <summary>
        /// Returns the first problem found, or "" when the root is a materials element, the first
        /// curves child has at least two points, each material is complete and names and ids are
        /// unique.
        /// </summary>
        public string ValidateDocument(XDocument document)
        {
            if (document == null || document.Root == null || document.Root.Name.LocalName != "materials")
            {
                return "Material library root element is invalid.";
            }
            XElement curve = GetChildren(document.Root, "curves").FirstOrDefault();
            if (curve == null || GetChildren(curve, "point").Count() < 2)
            {
                return "Material library must contain a valid curve.";
            }
            // Every element named material at any depth and in any namespace is checked, not only
            // those under classifications.
            foreach (XElement material in document.Descendants().Where(element => element.Name.LocalName == "material"))
            {
                string error = ValidateMaterial(material);
                if (error.Length > 0)
                {
                    return error;
                }
            }
            return ValidateUniqueMaterials(document);
        }

        /// <summary>
        /// A material needs a non-empty name and matid, and every property element, whether known
        /// or not, needs a non-empty value.
        /// </summary>
        private static string ValidateMaterial(XElement material)
        {
            string name = GetAttribute(material, "name");
            if (name.Length == 0 || GetAttribute(material, "matid").Length == 0)
            {
                return "Every material must have a name and material id.";
            }
            XElement properties = GetChild(material, "physicalproperties");
            foreach (XElement property in properties == null ? Enumerable.Empty<XElement>() : properties.Elements())
            {
                if (GetAttribute(property, "value").Length == 0)
                {
                    return "Material '" + name + "' contains a property without a value.";
                }
            }
            return "";
        }

        /// <summary>
        /// Names must be unique within each classification and ids across the library, both
        /// compared case-insensitively. Only materials sitting directly under a classification take
        /// part in these checks.
        /// </summary>
        private static string ValidateUniqueMaterials(XDocument document)
        {
            HashSet<string> materialIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement category in document.Descendants().Where(element => element.Name.LocalName == "classification"))
            {
                HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (XElement material in GetChildren(category, "material"))
                {
                    if (!names.Add(GetAttribute(material, "name")))
                    {
                        return "Material names must be unique within a category.";
                    }
                    if (!materialIds.Add(GetAttribute(material, "matid")))
                    {
                        return "Material ids must be unique within a library.";
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Three points at x 1, 2 and 3, one more than the two ValidateDocument requires.
        /// </summary>
        private static XElement CreateDefaultCurve()
        {
            return new XElement("curves",
                new XAttribute("id", "curve0"),
                new XElement("point", new XAttribute("x", "1.0"), new XAttribute("y", "1.0")),
                new XElement("point", new XAttribute("x", "2.0"), new XAttribute("y", "1.0")),
                new XElement("point", new XAttribute("x", "3.0"), new XAttribute("y", "1.0")));
        }

        /// <summary>
        /// Matches on local name so that elements with or without a namespace are found; a null
        /// parent yields an empty sequence, which lets FindCategory walk a missing level without a
        /// null check.
        /// </summary>
        private static IEnumerable<XElement> GetChildren(XElement parent, string localName)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(element => element.Name.LocalName == localName);
        }

        private static XElement GetChild(XElement parent, string localName)
        {
            return GetChildren(parent, localName).FirstOrDefault();
        }

        /// <summary>
        /// Returns "" for a null element or a missing attribute, so callers cannot tell a missing
        /// attribute from an empty one.
        /// </summary>
        private static string GetAttribute(XElement element, string name)
        {
            XAttribute attribute = element == null ? null : element.Attribute(name);
            return attribute != null ? attribute.Value : "";
        }

        /// <summary>
        /// Returns the fallback when the attribute is missing or is not invariant floating-point
        /// text.
        /// </summary>
        private static double GetDouble(XElement element, string name, double fallback)
        {
            double value;
            return double.TryParse(GetAttribute(element, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>
        /// Ids that do not parse as integers are skipped: ids "3", "7" and "x" give 8, and a
        /// library with no numeric ids gives 1.
        /// </summary>
        private static int GetNextMaterialId(XDocument document)
        {
            int value = 0;
            foreach (XElement material in document.Descendants().Where(element => element.Name.LocalName == "material"))
            {
                int id;
                if (int.TryParse(GetAttribute(material, "matid"), out id))
                {
                    value = Math.Max(value, id);
                }
            }
            return value + 1;
        }
    }
}
