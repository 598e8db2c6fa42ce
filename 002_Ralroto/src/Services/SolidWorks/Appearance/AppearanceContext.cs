/*
 * Opens a SolidWorks part for appearance inspection or editing and reads which color, transparency
 * and texture apply to a chosen part, body, feature or face. AppearanceContext.Open validates the
 * application and document, records the active configuration and display state, switches to the
 * requested ones and resolves the target entity. Disposing the context switches the document back.
 * AppearanceReader is built from an already opened context, indexes render materials for the
 * context's display state up front, then walks the target's faces. For each face it reports the
 * nearest assignment, looking at the face, then its feature, body and part.
 */
using System;
using System.Linq;
using ralroto.Models.SolidWorks;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Appearance
{
    sealed class AppearanceContext : IDisposable
    {
        /// <summary>
        /// Captured in the constructor before anything is switched, so Dispose can return the
        /// document to where the caller left it.
        /// </summary>
        readonly string originalConfiguration, originalDisplayState;
        /// <summary>
        /// First display state of the target configuration, treated as the state that was showing
        /// right after the configuration switch; Dispose reapplies it when a different state was
        /// applied.
        /// </summary>
        string targetPreviousDisplayState;
        public ModelDoc2 Document { get; private set; }
        public Configuration Configuration { get; private set; }
        public string DisplayState { get; private set; }
        public object Target { get; private set; }
        public AppearanceRequest Request { get; private set; }

        AppearanceContext(ModelDoc2 document, AppearanceRequest request)
        {
            Document = document;
            Request = request;
            Configuration = document.ConfigurationManager.ActiveConfiguration;
            originalConfiguration = Configuration.Name;
            // Treats the first name returned for the active configuration as its current display
            // state; empty when none are returned.
            originalDisplayState = GetDisplayStates(Configuration).FirstOrDefault() ?? "";
        }

        public static AppearanceContext Open(SldWorks application, AppearanceRequest request)
        {
            return Open(application, request, delegate { return application.ActiveDoc as ModelDoc2; });
        }
        public static AppearanceContext Open(SldWorks application, ModelDoc2 document, AppearanceRequest request)
        {
            return Open(application, request, delegate { return document; });
        }
        /// <summary>
        /// Checks run in a fixed order: the application, its major revision (at least 23), a part
        /// document, then write access only when the request writes. If Activate throws after the
        /// context exists, Dispose runs before rethrowing, so a half-switched document is put back.
        /// </summary>
        static AppearanceContext Open(SldWorks application, AppearanceRequest request, System.Func<ModelDoc2> getDocument)
        {
            if (application == null) throw new System.InvalidOperationException("SolidWorks is not running.");
            int major; if (!int.TryParse(application.RevisionNumber().Split('.')[0], out major) || major < 23)
                throw new System.NotSupportedException("Appearance inspection requires SolidWorks 2015 or later.");
            ModelDoc2 doc = getDocument();
            if (doc == null || ((IModelDoc2)doc).GetType() != (int)swDocumentTypes_e.swDocPART)
                throw new System.InvalidOperationException("Activate a SolidWorks part document first.");
            if (request.IsWrite && (doc.IsOpenedReadOnly() || doc.IsOpenedViewOnly()))
                throw new System.InvalidOperationException("The active part is read-only or view-only.");

            AppearanceContext result = new AppearanceContext(doc, request);
            try
            {
                result.Activate();
                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        void Activate()
        {
            // An empty requested configuration means stay on the active one, so no
            // ShowConfiguration2 call is made.
            string targetConfiguration = Request.Configuration.Length == 0 ? originalConfiguration : Request.Configuration;
            if (Document.GetConfigurationByName(targetConfiguration) == null)
                throw new System.ArgumentException("The requested configuration does not exist.");
            // A selection index is rejected whenever a configuration switch is needed; only
            // entity_ref is accepted there.
            if (Request.SelectionIndex > 0 && targetConfiguration != originalConfiguration)
                throw new System.ArgumentException("Use entity_ref when targeting an inactive configuration.");
            if (targetConfiguration != originalConfiguration && !Document.ShowConfiguration2(targetConfiguration))
                throw new System.InvalidOperationException("Could not activate the requested configuration.");

            // Re-read after the switch so the display states below belong to the configuration now
            // showing.
            Configuration = Document.ConfigurationManager.ActiveConfiguration;
            string[] states = GetDisplayStates(Configuration);
            targetPreviousDisplayState = states.FirstOrDefault() ?? "";
            DisplayState = Request.DisplayState.Length == 0 ? targetPreviousDisplayState : Request.DisplayState;
            if (!states.Contains(DisplayState, System.StringComparer.Ordinal))
                throw new System.ArgumentException("The requested display state does not exist in this configuration.");
            // Validation and target resolution happen before the display state is applied, so a
            // bad scope or reference throws without changing the display state.
            ValidateDisplayStateIsolation();
            Target = ResolveTarget();
            if (DisplayState != targetPreviousDisplayState && !Configuration.ApplyDisplayState(DisplayState))
                throw new System.InvalidOperationException("Could not activate the requested display state.");
        }

        void ValidateDisplayStateIsolation()
        {
            // Only matters for writes: when display states are not linked to configurations and
            // the part has two or more configurations, coloring is refused; a single configuration
            // passes.
            if (!Request.IsWrite || Document.ConfigurationManager.LinkDisplayStatesToConfigurations) return;
            System.Array names = Document.GetConfigurationNames() as System.Array;
            if (names != null && names.Length > 1)
                throw new System.InvalidOperationException("Link display states to configurations before coloring a part with multiple configurations.");
        }

        public void Dispose()
        {
            // Runs in reverse order of Activate: the display state first, then the configuration.
            // Each failed restore throws rather than leaving the document silently changed.
            if (!string.IsNullOrEmpty(targetPreviousDisplayState) && DisplayState != targetPreviousDisplayState && !Configuration.ApplyDisplayState(targetPreviousDisplayState))
                throw new System.InvalidOperationException("Could not restore the previous display state; inspect the active document.");
            // When the configuration was never switched, the work is done here and the original
            // display state is not reapplied.
            if (Document.ConfigurationManager.ActiveConfiguration.Name == originalConfiguration) return;
            if (!Document.ShowConfiguration2(originalConfiguration))
                throw new System.InvalidOperationException("Could not restore the original configuration; inspect the active document.");
            if (originalDisplayState.Length > 0 && !Document.ConfigurationManager.ActiveConfiguration.ApplyDisplayState(originalDisplayState))
                throw new System.InvalidOperationException("Could not restore the original display state; inspect the active document.");
        }

        public static string[] GetDisplayStates(Configuration configuration)
        {
            System.Array states = configuration.GetDisplayStates() as System.Array;
            // A null or non-array result gives an empty array; each element is turned into a
            // string with Convert.ToString.
            return states == null ? new string[0] : states.Cast<object>().Select(System.Convert.ToString).ToArray();
        }

        object ResolveTarget()
        {
            // Part scope returns the document itself and ignores both the selection index and
            // entity_ref.
            if (Request.Scope == "part") return Document;
            object value;
            if (Request.SelectionIndex > 0)
            {
                SelectionMgr selection = (SelectionMgr)Document.SelectionManager;
                // Reads the selection at the given index with mark -1.
                value = selection.GetSelectedObject6(Request.SelectionIndex, -1);
            }
            else
            {
                byte[] reference;
                // entity_ref is Base64 text of the persistent reference bytes that GetReference
                // produces.
                try { reference = System.Convert.FromBase64String(Request.EntityReference); }
                catch (System.FormatException) { throw new System.ArgumentException("entity_ref is not a valid persistent reference."); }
                int state; value = Document.Extension.GetObjectByPersistReference3(reference, out state);
                if (state != (int)swPersistReferencedObjectStates_e.swPersistReferencedObject_Ok)
                    throw new System.ArgumentException("The entity is missing or suppressed; read its reference again.");
            }
            // The resolved object must match the scope's type. Any scope other than part, body,
            // face or feature always ends in the exception below.
            if ((Request.Scope == "body" && value is Body2) || (Request.Scope == "face" && value is Face2) || (Request.Scope == "feature" && value is Feature)) return value;
            throw new System.ArgumentException("The selected entity does not match the requested scope.");
        }

        public string GetReference(object entity)
        {
            // The part has no persistent reference, so the literal "part" stands for it in reports
            // and as the cache key in AppearanceReader.
            if (entity is ModelDoc2 || entity is PartDoc) return "part";
            byte[] value = Document.Extension.GetPersistReference3(entity) as byte[];
            if (value == null || value.Length == 0) throw new System.InvalidOperationException("SolidWorks did not provide a persistent entity reference.");
            return System.Convert.ToBase64String(value);
        }
    }

    sealed class AppearanceReader
    {
        /// <summary>
        /// Render materials whose ColorForm is at or below this value and which have no texture
        /// file are not counted as textures.
        /// </summary>
        const int PlainColorForm = 1;
        readonly AppearanceContext context;
        /// <summary>
        /// Keyed by entity reference. Null results are stored too, so an entity without an
        /// assignment is read only once.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<string, AppearanceAssignment> assignments = new System.Collections.Generic.Dictionary<string, AppearanceAssignment>(System.StringComparer.Ordinal);
        readonly System.Collections.Generic.HashSet<string> texturedEntities = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
        readonly System.Collections.Generic.HashSet<string> imageTexturedEntities = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

        public AppearanceReader(AppearanceContext context)
        {
            this.context = context;
            // Textures are indexed at construction from the context's display state, so the
            // context must already be opened.
            ReadTextures();
        }

        public AppearanceReport Read()
        {
            AppearanceReport report = new AppearanceReport
            {
                DocumentName = context.Document.GetTitle(),
                Configuration = context.Configuration.Name,
                DisplayState = context.DisplayState,
                Scope = context.Request.Scope,
                EntityReference = context.GetReference(context.Target),
                ConfigurationNames = GetItems(context.Document.GetConfigurationNames()).Select(System.Convert.ToString).ToArray(),
                DisplayStates = AppearanceContext.GetDisplayStates(context.Configuration),
                PartTransparency = context.Target is ModelDoc2 ? GetTransparency(context.Document.MaterialPropertyValues) : null,
                Assigned = ReadAssignment(context.Target, context.Request.Scope)
            };
            foreach (Face2 face in GetTargetFaces()) report.Faces.Add(ReadFace(face));
            return report;
        }

        AppearanceFace ReadFace(Face2 face)
        {
            Body2 body = face.GetBody();
            Feature feature = face.GetFeature();
            // The first non-null level wins: face, then feature (skipped when the face has none),
            // then body, then part. Because of the cache, faces sharing a body or feature reuse
            // the same lookup.
            AppearanceAssignment value = ReadAssignment(face, "face") ?? (feature == null ? null : ReadAssignment(feature, "feature")) ?? ReadAssignment(body, "body") ?? ReadAssignment(context.Document, "part");
            return new AppearanceFace
            {
                Entity = face,
                EntityReference = context.GetReference(face),
                BodyReference = context.GetReference(body),
                BodyName = body.Name ?? "",
                FeatureReference = feature == null ? "" : context.GetReference(feature),
                FeatureName = feature == null ? "" : feature.Name ?? "",
                Appearance = value
            };
        }

        AppearanceAssignment ReadAssignment(object entity, string level)
        {
            string reference = context.GetReference(entity);
            AppearanceAssignment cached;
            if (assignments.TryGetValue(reference, out cached)) return cached;
            object values = ReadValues(entity);
            System.Drawing.Color? color = GetColor(values);
            // Image texture comes from the render-material index or from a direct GetTexture call;
            // a non-image textured material only sets HasTexture.
            bool imageTexture = imageTexturedEntities.Contains(reference) || GetTexture(entity) != null;
            bool hasTexture = imageTexture || texturedEntities.Contains(reference);
            // An entity with neither a valid color nor any texture yields null, so the lookup in
            // ReadFace falls through to the next level.
            AppearanceAssignment result = color.HasValue || hasTexture
                ? new AppearanceAssignment { Level = level, EntityReference = reference, Color = color, Transparency = GetTransparency(values), HasTexture = hasTexture, HasImageTexture = imageTexture }
                : null;
            assignments.Add(reference, result);
            return result;
        }

        object ReadValues(object entity)
        {
            // Face and feature values are read for this configuration only; the part level uses
            // the display state's properties.
            int options = (int)swInConfigurationOpts_e.swThisConfiguration;
            if (entity is Face2) return ((Face2)entity).GetMaterialPropertyValues2(options, null);
            if (entity is Feature) return ((Feature)entity).GetMaterialPropertyValues2(options, null);
            if (entity is Body2) return ((Body2)entity).MaterialPropertyValues2;
            return context.Configuration.GetDisplayStateProperties(context.DisplayState);
        }

        internal static System.Drawing.Color? GetColor(object value)
        {
            System.Array values = value as System.Array;
            // Uses the first three values as red, green and blue in 0..1. For example 0.5, 0.2,
            // 1.0 becomes 128, 51, 255 after Math.Round on 127.5, 51 and 255. Fewer than three
            // values, NaN or any channel outside 0..1 gives null.
            if (values == null || values.Length < 3) return null;
            double[] channels = values.Cast<object>().Take(3).Select(System.Convert.ToDouble).ToArray();
            if (channels.Any(channel => double.IsNaN(channel) || channel < 0 || channel > 1)) return null;
            return System.Drawing.Color.FromArgb((int)System.Math.Round(channels[0] * 255), (int)System.Math.Round(channels[1] * 255), (int)System.Math.Round(channels[2] * 255));
        }

        internal static double? GetTransparency(object value)
        {
            System.Array values = value as System.Array;
            // Transparency sits at index 7, so at least eight values are needed. A value of 0.3 is
            // returned as is; 1.5 or NaN gives null.
            if (values == null || values.Length < 8) return null;
            double transparency = System.Convert.ToDouble(values.GetValue(7));
            return double.IsNaN(transparency) || transparency < 0 || transparency > 1 ? (double?)null : transparency;
        }

        Texture GetTexture(object entity)
        {
            string configuration = context.Configuration.Name;
            if (entity is Face2) return ((Face2)entity).GetTexture(configuration);
            if (entity is Feature) return ((Feature)entity).GetTexture(configuration);
            if (entity is Body2) return ((Body2)entity).GetTexture(configuration);
            // Entities other than face, feature and body fall back to the document-level texture
            // for the configuration.
            return context.Document.Extension.GetTexture(configuration);
        }

        System.Collections.Generic.IEnumerable<Face2> GetTargetFaces()
        {
            if (context.Target is Face2) return new[] { (Face2)context.Target };
            if (context.Target is Body2) return GetItems(((Body2)context.Target).GetFaces()).Cast<Face2>();
            // A feature's faces are de-duplicated by persistent reference, keeping the first of
            // each group; body faces are returned as listed.
            if (context.Target is Feature) return GetItems(((Feature)context.Target).GetFaces()).Cast<Face2>().GroupBy(context.GetReference).Select(group => group.First());
            // Part scope walks every body returned for swAllBodies and flattens their faces.
            return GetItems(((PartDoc)context.Document).GetBodies2((int)swBodyType_e.swAllBodies, false)).Cast<Body2>()
                .SelectMany(item => GetItems(item.GetFaces()).Cast<Face2>());
        }

        void ReadTextures()
        {
            object value = context.Document.Extension.GetRenderMaterials2((int)swDisplayStateOpts_e.swSpecifyDisplayState, new[] { context.DisplayState });
            foreach (RenderMaterial material in GetItems(value))
            {
                bool hasImage = !string.IsNullOrEmpty(material.TextureFilename);
                // Skips materials with no texture file whose ColorForm is at or below
                // PlainColorForm; the rest mark all their entities as textured, and those with a
                // file also as image-textured.
                if (!hasImage && material.ColorForm <= PlainColorForm) continue;
                foreach (object entity in GetItems(material.GetEntities()))
                {
                    texturedEntities.Add(context.GetReference(entity));
                    if (hasImage) imageTexturedEntities.Add(context.GetReference(entity));
                }
            }
        }

        internal static System.Collections.Generic.IEnumerable<object> GetItems(object value)
        {
            System.Array values = value as System.Array;
            // Null or any non-array value becomes an empty sequence, so callers can loop without
            // null checks.
            return values == null ? Enumerable.Empty<object>() : values.Cast<object>();
        }
    }
}
