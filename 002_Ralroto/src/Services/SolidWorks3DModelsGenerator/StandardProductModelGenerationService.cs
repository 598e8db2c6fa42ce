/*
 * Turns a catalog product item into a SolidWorks part by choosing a generator from the item's
 * group code, and reports the outcome as a StandardProductModelGenerationResult instead of
 * throwing. Non-profile parts go through GenerateStandardPart. That path captures the active
 * assembly, builds the part through BuildStandardPartModel (generation, entity names, seating mate
 * reference, identity), opens Save As and then starts interactive insertion into the captured
 * assembly. Profiles take a separate path. Their generator reports whether it made a new part, and
 * only a new part gets the Save As prompt. Exceptions from any generator become Failed results
 * with a bracketed diagnostic code. WasherSketchBuilder holds shared sketch helpers: a dimensioned
 * concentric ring sketch anchored to the origin, closed-contour joining, centre-axis relations and
 * top-plane dimensions.
 */
using System;
using ralroto.Models.StandardProducts;
using ralroto.Services.StandardProducts;
using SldWorks = SolidWorks.Interop.sldworks.SldWorks;
using ModelDoc2 = SolidWorks.Interop.sldworks.ModelDoc2;
using IModelDoc2 = SolidWorks.Interop.sldworks.IModelDoc2;
using Feature = SolidWorks.Interop.sldworks.Feature;
using SketchSegment = SolidWorks.Interop.sldworks.SketchSegment;
using SketchArc = SolidWorks.Interop.sldworks.SketchArc;
using SketchPoint = SolidWorks.Interop.sldworks.SketchPoint;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The single supported-product model pipeline. Every product type — threaded
    /// fasteners, nuts and washers, pins and nails, retaining rings, radial bearings
    /// and the hollow and rolled steel profiles — is produced here; every new part is
    /// offered under a Save As prompt.
    /// </summary>
    internal sealed class StandardProductModelGenerationService
    {
        /// <summary>
        /// Group codes are matched case-insensitively by IsProductGroup. The same codes feed
        /// IsSupportedProduct and the dispatch chain, so the two must be kept in step when a group
        /// is added.
        /// </summary>
        internal const string WasherGroupCode = "washers";
        internal const string SquareWasherGroupCode = "square_washers";
        internal const string LockWasherGroupCode = "spring_lock_washers";
        internal const string HexNutGroupCode = "hex_nuts";
        internal const string WingNutGroupCode = "wing_nuts";
        internal const string RetainingWasherGroupCode = "retaining_washers";
        internal const string ShaftRetainingRingGroupCode = "shaft_retaining_rings";
        internal const string BoreRetainingRingGroupCode = "bore_retaining_rings";
        internal const string ClevisPinGroupCode = "clevis_pins_with_head";
        internal const string HeadlessClevisPinGroupCode = "clevis_pins_without_head";
        internal const string SplitPinGroupCode = "split_pins";
        internal const string ParallelPinGroupCode = "parallel_pins";
        internal const string ParallelPinInternalThreadGroupCode = "parallel_pins_internal_thread";
        internal const string SpringPinGroupCode = "spring_pins";
        internal const string SocketHeadCapScrewGroupCode = "socket_head_cap_screws";
        internal const string CountersunkHeadScrewGroupCode = "countersunk_head_screws";
        internal const string ButtonHeadScrewGroupCode = "button_head_screws";
        internal const string ShoulderScrewGroupCode = "shoulder_screws";
        internal const string SetScrewGroupCode = "hexagon_socket_set_screws";
        internal const string PanHeadScrewGroupCode = "pan_head_screws";
        internal const string HexHeadBoltGroupCode = "hex_head_bolts";
        internal const string HexHeadScrewGroupCode = "hex_head_screws";
        internal const string LiftingEyeBoltGroupCode = "lifting_eye_bolts";
        internal const string PlasterboardScrewGroupCode = "plasterboard_screws";
        internal const string NailGroupCode = "nails";
        internal const string RadialBearingGroupCode = "radial_bearings";
        internal const string RectangularHollowProfileGroupCode = "profile_square_rectangular_tubes";
        internal const string RoundHollowProfileGroupCode = "profile_round_tubes";
        internal const string EllipticalHollowProfileGroupCode = "profile_elliptical_tubes";
        internal const string ChannelProfileGroupCode = "profile_channels";
        internal const string IBeamProfileGroupCode = "profile_i_beams";

        /// <summary>
        /// One generator instance per family, created eagerly with the service and reused for every
        /// call made on it.
        /// </summary>
        private readonly WasherModelGenerator washerGenerator = new WasherModelGenerator();
        private readonly SquareWasherModelGenerator squareWasherGenerator = new SquareWasherModelGenerator();
        private readonly LockWasherModelGenerator lockWasherGenerator = new LockWasherModelGenerator();
        private readonly HexNutModelGenerator hexNutGenerator = new HexNutModelGenerator();
        private readonly UnchamferedHexNutModelGenerator unchamferedHexNutGenerator = new UnchamferedHexNutModelGenerator();
        private readonly PrevailingTorqueHexNutModelGenerator prevailingTorqueHexNutGenerator = new PrevailingTorqueHexNutModelGenerator();
        private readonly WingNutModelGenerator wingNutGenerator = new WingNutModelGenerator();
        private readonly RetainingWasherModelGenerator retainingWasherGenerator = new RetainingWasherModelGenerator();
        private readonly ShaftRetainingRingModelGenerator shaftRetainingRingGenerator = new ShaftRetainingRingModelGenerator();
        private readonly BoreRetainingRingModelGenerator boreRetainingRingGenerator = new BoreRetainingRingModelGenerator();
        private readonly ClevisPinModelGenerator clevisPinGenerator = new ClevisPinModelGenerator();
        private readonly HeadlessClevisPinModelGenerator headlessClevisPinGenerator = new HeadlessClevisPinModelGenerator();
        private readonly SplitPinModelGenerator splitPinGenerator = new SplitPinModelGenerator();
        private readonly ParallelPinModelGenerator parallelPinGenerator = new ParallelPinModelGenerator();
        private readonly InternalThreadPinModelGenerator internalThreadPinGenerator = new InternalThreadPinModelGenerator();
        private readonly SpringPinModelGenerator springPinGenerator = new SpringPinModelGenerator();
        private readonly NailModelGenerator nailGenerator = new NailModelGenerator();
        private readonly SocketHeadCapScrewModelGenerator socketHeadCapScrewGenerator = new SocketHeadCapScrewModelGenerator();
        private readonly SocketCountersunkHeadScrewModelGenerator countersunkHeadScrewGenerator = new SocketCountersunkHeadScrewModelGenerator();
        private readonly SocketButtonHeadScrewModelGenerator buttonHeadScrewGenerator = new SocketButtonHeadScrewModelGenerator();
        private readonly ShoulderScrewModelGenerator shoulderScrewGenerator = new ShoulderScrewModelGenerator();
        private readonly SetScrewModelGenerator setScrewGenerator = new SetScrewModelGenerator();
        private readonly PanHeadScrewModelGenerator panHeadScrewGenerator = new PanHeadScrewModelGenerator();
        private readonly HexHeadFastenerModelGenerator hexHeadFastenerGenerator = new HexHeadFastenerModelGenerator();
        private readonly ReducedShankHexHeadBoltModelGenerator reducedShankHexHeadBoltGenerator = new ReducedShankHexHeadBoltModelGenerator();
        private readonly LiftingEyeBoltModelGenerator liftingEyeBoltGenerator = new LiftingEyeBoltModelGenerator();
        private readonly PlasterboardScrewModelGenerator plasterboardScrewGenerator = new PlasterboardScrewModelGenerator();
        private readonly RadialBearingModelGenerator radialBearingGenerator = new RadialBearingModelGenerator();
        private readonly RectangularHollowProfileModelGenerator rectangularProfileGenerator = new RectangularHollowProfileModelGenerator();
        private readonly RoundHollowProfileModelGenerator roundProfileGenerator = new RoundHollowProfileModelGenerator();
        private readonly EllipticalHollowProfileModelGenerator ellipticalProfileGenerator = new EllipticalHollowProfileModelGenerator();
        private readonly RolledSteelProfileModelGenerator rolledProfileGenerator = new RolledSteelProfileModelGenerator();
        /// <summary>
        /// Services shared by both the standard-part and profile paths. Assembly insertion is used
        /// only for non-profile parts.
        /// </summary>
        private readonly GeneratedModelSavePromptService savePromptService = new GeneratedModelSavePromptService();
        private readonly GeneratedModelAssemblyInsertionService assemblyInsertionService = new GeneratedModelAssemblyInsertionService();
        private readonly StandardPartIdentityService identityService = new StandardPartIdentityService();

        /// <summary>
        /// Convenience overload that always builds a new part with default options.
        /// </summary>
        public StandardProductModelGenerationResult Generate(StandardProductItem product)
        {
            return Generate(product, StandardProductModelGenerationOptions.CreateNewPart());
        }

        /// <summary>
        /// Checks run in a fixed order: a null product gives a Failed result with STDMODEL-001, and
        /// an excluded or unsupported group gives UnsupportedGroup with empty names. Only after
        /// that does any SolidWorks work start. A missing running application is reported as
        /// SolidWorksNotRunning by the inner methods, not as an exception.
        /// </summary>
        public StandardProductModelGenerationResult Generate(
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            if (product == null)
            {
                return CreateFailedResult("[STDMODEL-001] Product data is not available.");
            }

            // The exclusion list is consulted before support, so a product whose group is
            // supported can still come back as UnsupportedGroup.
            if (StandardProductGenerationExclusions.IsExcludedProduct(product) || !IsSupportedProduct(product))
            {
                return new StandardProductModelGenerationResult(
                    StandardProductModelGenerationStatus.UnsupportedGroup,
                    "",
                    "",
                    "",
                    StandardProductBuildTarget.Unknown,
                    isNewPart: false,
                    saveDialogOpened: false,
                    isExtruded: false, isProfile: false);
            }

            // Null options fall back to a new-part request, so the inner methods can read option
            // properties without null checks.
            StandardProductModelGenerationOptions resolvedOptions = options ?? StandardProductModelGenerationOptions.CreateNewPart();

            try
            {
                // Profiles are routed away before the part path. A profile group therefore never
                // reaches GenerateModel, whose chain ends in the hex nut fallthrough.
                return IsProfileProduct(product)
                    ? GenerateProfile(product, resolvedOptions)
                    : GenerateStandardPart(product, resolvedOptions);
            }
            catch (Exception exception)
            {
                // Any exception, including the ArgumentException thrown for prevailing torque
                // standards, is folded into a Failed result. A message that already carries a
                // bracketed code keeps it unchanged.
                return CreateFailedResult(GetExceptionDiagnostic(exception));
            }
        }

        /// <summary>
        /// Callers must pass a non-null product, because Group is read directly. HexNutGroupCode
        /// has no branch of its own in the dispatch chain; it is built by the final fallthrough to
        /// GenerateHexNut. For the same reason, a group accepted here but given no branch in
        /// GenerateModel, GenerateCatalogRowModel or GenerateThreadedFastenerModel would also be
        /// built as a hex nut.
        /// </summary>
        internal static bool IsSupportedProduct(StandardProductItem product)
        {
            return NewStandardPartGenerators.IsSupportedGroup(product.Group == null ? "" : product.Group.Code)
                   || IsProductGroup(product, WasherGroupCode)
                   || IsProductGroup(product, SquareWasherGroupCode)
                   || IsProductGroup(product, LockWasherGroupCode)
                   || IsProductGroup(product, HexNutGroupCode)
                   || IsProductGroup(product, WingNutGroupCode)
                   || IsProductGroup(product, RetainingWasherGroupCode)
                   || IsProductGroup(product, ShaftRetainingRingGroupCode)
                   || IsProductGroup(product, BoreRetainingRingGroupCode)
                   || IsProductGroup(product, ClevisPinGroupCode)
                   || IsProductGroup(product, HeadlessClevisPinGroupCode)
                   || IsProductGroup(product, SplitPinGroupCode)
                   || IsProductGroup(product, ParallelPinGroupCode)
                   || IsProductGroup(product, ParallelPinInternalThreadGroupCode)
                   || IsProductGroup(product, SpringPinGroupCode)
                   || IsProductGroup(product, NailGroupCode)
                   || IsProductGroup(product, SocketHeadCapScrewGroupCode)
                   || IsProductGroup(product, CountersunkHeadScrewGroupCode)
                   || IsProductGroup(product, ButtonHeadScrewGroupCode)
                   || IsProductGroup(product, ShoulderScrewGroupCode)
                   || IsProductGroup(product, SetScrewGroupCode)
                   || IsProductGroup(product, PanHeadScrewGroupCode)
                   || IsProductGroup(product, HexHeadBoltGroupCode)
                   || IsProductGroup(product, HexHeadScrewGroupCode)
                   || IsProductGroup(product, LiftingEyeBoltGroupCode)
                   || IsPlasterboardScrewProduct(product)
                   || IsRadialBearingProduct(product)
                   || IsProfileProduct(product);
        }

        /// <summary>
        /// Builds a non-profile part, offers it for saving and starts insertion into the assembly
        /// that was active beforehand.
        /// </summary>
        private StandardProductModelGenerationResult GenerateStandardPart(
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null)
            {
                return new StandardProductModelGenerationResult(
                    StandardProductModelGenerationStatus.SolidWorksNotRunning,
                    "",
                    "",
                    "",
                    StandardProductBuildTarget.Unknown,
                    isNewPart: false,
                    saveDialogOpened: false,
                    isExtruded: false, isProfile: false);
            }

            // The application is brought forward before anything is built, so the Save As dialog
            // and the insertion interaction appear in a visible window.
            SolidWorksConnectionService.ShowAndActivate(application);
            // Captured before BuildStandardPartModel runs, so it reflects the document the user
            // had active before the new part was created.
            ModelDoc2 sourceAssembly = assemblyInsertionService.CaptureActiveAssembly(application);
            ModelDoc2 model = BuildStandardPartModel(application, product, options);
            string requestedFileName = GetRequestedFileName(product, options);
            string defaultFileName = GetDefaultFileName(product);
            // The cast reaches the interface's GetType, which reports the SolidWorks document
            // type, rather than System.Object.GetType. The suggested name is worked out
            // independently of what the user then types in the dialog.
            string suggestedFileName = GeneratedModelSavePromptService.GetSuggestedFileName(requestedFileName, defaultFileName, ((IModelDoc2)model).GetType());
            // The dialog is opened before insertion starts. The path reported below is read
            // afterwards, so it is whatever path the document has once the dialog has returned.
            savePromptService.OpenSaveAsDialog(application, model, requestedFileName, defaultFileName);
            assemblyInsertionService.StartInteractiveInsertion(application, sourceAssembly, model);
            // This path always reports a new, extruded, non-profile part with the dialog marked as
            // opened, whatever the user chose in it.
            return new StandardProductModelGenerationResult(
                StandardProductModelGenerationStatus.Created,
                "",
                suggestedFileName,
                model.GetPathName(),
                StandardProductBuildTarget.NewPart,
                isNewPart: true,
                saveDialogOpened: true,
                isExtruded: true,
                isProfile: false);
        }

        /// <summary>
        /// Builds one standard part in a fresh, already-active part document: generates
        /// the model, applies its unified entity names and adds the seating mate
        /// reference, then tags the document with the product's standard. Unlike
        /// <see cref="GenerateStandardPart"/> it opens no Save As dialog.
        /// </summary>
        public ModelDoc2 BuildStandardPartModel(
            SldWorks application,
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            // Public entry point, so it repeats the null-options fallback. Naming, the seating
            // reference and the identity tag are applied to every part, whichever generator built
            // it.
            ModelDoc2 model = GenerateModel(application, product, options ?? StandardProductModelGenerationOptions.CreateNewPart());
            ModelEntityNameWriter.SetEntityNames(model);
            MateReferenceBuilder.AddSeatingReference(model);
            identityService.SetIdentity(model, product.Standard);
            return model;
        }

        /// <summary>
        /// Profile path. Unlike GenerateStandardPart it captures no assembly and starts no
        /// insertion.
        /// </summary>
        private StandardProductModelGenerationResult GenerateProfile(
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            SldWorks application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null)
            {
                return new StandardProductModelGenerationResult(
                    StandardProductModelGenerationStatus.SolidWorksNotRunning,
                    "",
                    "",
                    "",
                    StandardProductBuildTarget.Unknown,
                    isNewPart: false,
                    saveDialogOpened: false,
                    isExtruded: false, isProfile: false);
            }

            SolidWorksConnectionService.ShowAndActivate(application);
            ProfileModelGenerationData data = GenerateProfileModel(application, product, options);
            // Only a new part is offered for saving. When the generator worked in an existing
            // part, the result carries empty suggested and saved names and reports the dialog as
            // not opened.
            return data.IsNewPart ? SaveProfilePart(application, product, data, options) : CreateProfileResult(data, "", "", false);
        }

        private ProfileModelGenerationData GenerateProfileModel(
            SldWorks application,
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            // Tested in this order: round, elliptical, rolled steel. Anything else reaching this
            // method is built as a rectangular hollow profile, the only remaining group that
            // IsProfileProduct accepts.
            if (IsProductGroup(product, RoundHollowProfileGroupCode))
            {
                return roundProfileGenerator.Generate(application, product.Parameters, options);
            }

            if (IsProductGroup(product, EllipticalHollowProfileGroupCode))
            {
                return ellipticalProfileGenerator.Generate(application, product.Parameters, options);
            }

            if (IsRolledSteelProfileProduct(product))
            {
                // Rolled steel covers only channels and I-beams, so any rolled product that is not
                // a channel is an I-beam.
                RolledSteelProfileKind kind = IsProductGroup(product, ChannelProfileGroupCode)
                    ? RolledSteelProfileKind.Channel
                    : RolledSteelProfileKind.IBeam;
                return rolledProfileGenerator.Generate(application, product.Parameters, options, kind);
            }

            return rectangularProfileGenerator.Generate(application, product.Parameters, options);
        }

        /// <summary>
        /// Same naming sequence as GenerateStandardPart, applied to the profile generator's model.
        /// </summary>
        private StandardProductModelGenerationResult SaveProfilePart(
            SldWorks application,
            StandardProductItem product,
            ProfileModelGenerationData data,
            StandardProductModelGenerationOptions options)
        {
            string requestedFileName = GetRequestedFileName(product, options);
            string defaultFileName = GetDefaultFileName(product);
            string suggestedFileName = GeneratedModelSavePromptService.GetSuggestedFileName(requestedFileName, defaultFileName, ((IModelDoc2)data.Model).GetType());
            savePromptService.OpenSaveAsDialog(application, data.Model, requestedFileName, defaultFileName);
            return CreateProfileResult(data, suggestedFileName, data.Model.GetPathName(), true);
        }

        /// <summary>
        /// Maps the profile data onto a result. The target follows IsNewPart (NewPart or
        /// ExistingPart), and the final argument always marks the result as a profile.
        /// </summary>
        private static StandardProductModelGenerationResult CreateProfileResult(
            ProfileModelGenerationData data,
            string suggestedFileName,
            string savedFilePath,
            bool saveDialogOpened)
        {
            StandardProductBuildTarget target = data.IsNewPart
                ? StandardProductBuildTarget.NewPart
                : StandardProductBuildTarget.ExistingPart;
            return new StandardProductModelGenerationResult(
                StandardProductModelGenerationStatus.Created,
                "",
                suggestedFileName,
                savedFilePath,
                target,
                data.IsNewPart,
                data.IsExtruded,
                saveDialogOpened,
                true);
        }

        /// <summary>
        /// NewStandardPartGenerators is checked first, so it takes precedence for any group it
        /// supports, even one that also has its own branch below. Only bearings, retaining rings
        /// and plasterboard screws consume the options, taking bearing detail levels, ring design
        /// and thread displays respectively. Every other family is built from the catalog row
        /// alone.
        /// </summary>
        private ModelDoc2 GenerateModel(
            SldWorks application,
            StandardProductItem product,
            StandardProductModelGenerationOptions options)
        {
            if (NewStandardPartGenerators.IsSupportedGroup(product.Group == null ? "" : product.Group.Code))
            {
                return NewStandardPartGenerators.Generate(application, product);
            }

            if (IsRadialBearingProduct(product))
            {
                return radialBearingGenerator.GenerateRadialBearing(application, product.Parameters, options.BearingDetailLevels);
            }

            if (IsShaftRetainingRingProduct(product))
            {
                return shaftRetainingRingGenerator.GenerateShaftRetainingRing(application, product.Parameters, options.RingDesign);
            }

            if (IsBoreRetainingRingProduct(product))
            {
                return boreRetainingRingGenerator.GenerateBoreRetainingRing(application, product.Parameters, options.RingDesign);
            }

            if (IsPlasterboardScrewProduct(product))
            {
                return plasterboardScrewGenerator.GeneratePlasterboardScrew(application, product.Parameters, options.ThreadDisplays);
            }

            return GenerateCatalogRowModel(application, product);
        }

        /// <summary>
        /// Washers, pins, nails, wing nuts and retaining washers are built from the row parameters
        /// only. Every other group continues to the threaded fastener chain.
        /// </summary>
        private ModelDoc2 GenerateCatalogRowModel(SldWorks application, StandardProductItem product)
        {
            // Parameters are passed through as they are; whether a null set is acceptable is left
            // to each generator.
            StandardProductParameters parameters = product.Parameters;
            if (IsProductGroup(product, WasherGroupCode))
            {
                return washerGenerator.GenerateWasher(application, parameters);
            }

            if (IsProductGroup(product, SquareWasherGroupCode))
            {
                return squareWasherGenerator.GenerateSquareWasher(application, parameters);
            }

            if (IsProductGroup(product, LockWasherGroupCode))
            {
                return lockWasherGenerator.GenerateLockWasher(application, parameters);
            }

            if (IsProductGroup(product, ClevisPinGroupCode))
            {
                return clevisPinGenerator.GenerateClevisPin(application, parameters);
            }

            if (IsProductGroup(product, HeadlessClevisPinGroupCode))
            {
                return headlessClevisPinGenerator.GenerateHeadlessClevisPin(application, parameters);
            }

            if (IsProductGroup(product, SplitPinGroupCode))
            {
                return splitPinGenerator.GenerateSplitPin(application, parameters);
            }

            if (IsProductGroup(product, ParallelPinGroupCode))
            {
                return parallelPinGenerator.GenerateParallelPin(application, parameters);
            }

            if (IsProductGroup(product, ParallelPinInternalThreadGroupCode))
            {
                return internalThreadPinGenerator.GenerateInternalThreadPin(application, parameters);
            }

            if (IsProductGroup(product, SpringPinGroupCode))
            {
                return springPinGenerator.GenerateSpringPin(application, parameters);
            }

            if (IsProductGroup(product, NailGroupCode))
            {
                return nailGenerator.GenerateNail(application, parameters);
            }

            if (IsProductGroup(product, WingNutGroupCode))
            {
                return wingNutGenerator.GenerateWingNut(application, parameters);
            }

            if (IsProductGroup(product, RetainingWasherGroupCode))
            {
                return retainingWasherGenerator.GenerateRetainingWasher(application, parameters);
            }

            return GenerateThreadedFastenerModel(application, product);
        }

        /// <summary>
        /// Screws and bolts, checked group by group. The lifting eye bolt also receives the
        /// standard number, which is null when the product has no standard.
        /// </summary>
        private ModelDoc2 GenerateThreadedFastenerModel(
            SldWorks application,
            StandardProductItem product)
        {
            StandardProductParameters parameters = product.Parameters;
            if (IsProductGroup(product, SocketHeadCapScrewGroupCode))
            {
                return socketHeadCapScrewGenerator.GenerateSocketHeadCapScrew(application, parameters);
            }

            if (IsProductGroup(product, CountersunkHeadScrewGroupCode))
            {
                return countersunkHeadScrewGenerator.GenerateSocketCountersunkHeadScrew(application, parameters);
            }

            if (IsProductGroup(product, ButtonHeadScrewGroupCode))
            {
                return buttonHeadScrewGenerator.GenerateSocketButtonHeadScrew(application, parameters);
            }

            if (IsProductGroup(product, ShoulderScrewGroupCode))
            {
                return shoulderScrewGenerator.GenerateShoulderScrew(application, parameters);
            }

            if (IsProductGroup(product, SetScrewGroupCode))
            {
                return setScrewGenerator.GenerateSetScrew(application, parameters);
            }

            if (IsProductGroup(product, PanHeadScrewGroupCode))
            {
                return panHeadScrewGenerator.GeneratePanHeadScrew(application, parameters);
            }

            if (IsProductGroup(product, HexHeadBoltGroupCode))
            {
                return GenerateHexHeadBolt(application, parameters);
            }

            if (IsProductGroup(product, HexHeadScrewGroupCode))
            {
                return hexHeadFastenerGenerator.GenerateHexHeadScrew(application, parameters);
            }

            if (IsProductGroup(product, LiftingEyeBoltGroupCode))
            {
                return liftingEyeBoltGenerator.GenerateLiftingEyeBolt(
                    application,
                    parameters,
                    product.Standard?.StandardNumber);
            }

            // Reached by hex_nuts and by any supported group that matched none of the branches
            // above.
            return GenerateHexNut(application, product);
        }

        /// <summary>
        /// Hex head bolts split by row: a row recognised as reduced shank goes to its own
        /// generator, and every other row to the ordinary hex head bolt builder.
        /// </summary>
        private ModelDoc2 GenerateHexHeadBolt(
            SldWorks application,
            StandardProductParameters parameters)
        {
            return ReducedShankHexHeadBoltGeometry.IsReducedShankRow(parameters)
                ? reducedShankHexHeadBoltGenerator.GenerateReducedShankHexHeadBolt(application, parameters)
                : hexHeadFastenerGenerator.GenerateHexHeadBolt(application, parameters);
        }

        /// <summary>
        /// Three nut families chosen from the row. The prevailing torque check comes first; only
        /// after it does the standard-number guard run, and then the chamfer test picks between the
        /// unchamfered and the chamfered plain nut.
        /// </summary>
        private ModelDoc2 GenerateHexNut(SldWorks application, StandardProductItem product)
        {
            StandardProductParameters parameters = product.Parameters;
            // An all-metal prevailing torque nut carries no `m` value at all, so the
            // plain hex nut solid is never built for it — its staked body is its own
            // family.
            if (HexNutGeometry.IsPrevailingTorqueRow(parameters))
            {
                return prevailingTorqueHexNutGenerator.GenerateNut(application, parameters);
            }

            // Throws for a prevailing torque standard that reached the plain nut path because its
            // row did not match the prevailing torque row test.
            ValidatePlainNutRow(product);
            return HexNutGeometry.IsUnchamferedRow(parameters)
                ? unchamferedHexNutGenerator.GenerateNut(application, parameters)
                : hexNutGenerator.GenerateNut(application, parameters);
        }

        /// <summary>
        /// Guards the plain nut family's assumption: no row of it carries a prevailing
        /// torque component, whose stated `nut_height` is the staked nut's own rather
        /// than the nut-body height the plain nut is driven from.
        /// </summary>
        private static void ValidatePlainNutRow(StandardProductItem product)
        {
            // A missing standard is treated as an empty standard number before the prevailing
            // torque standard check.
            string standardNumber = product.Standard == null ? "" : product.Standard.StandardNumber;
            if (HexNutGeometry.IsPrevailingTorqueStandard(standardNumber))
            {
                throw new ArgumentException(
                    "[STDMODEL-003] A prevailing torque nut row carries no nut body height.");
            }
        }

        /// <summary>
        /// A message counts as already coded when it starts with '[' and its first ']' sits at
        /// index 2 or later. "[WASHERGEN-010] Failed…" is returned unchanged, while "[] x" has ']'
        /// at index 1 and becomes "[STDMODEL-002] [] x". An empty or whitespace message, or a null
        /// exception, yields "[STDMODEL-002] Model generation failed."
        /// </summary>
        private static string GetExceptionDiagnostic(Exception exception)
        {
            string message = exception == null ? "" : exception.Message;
            if (!string.IsNullOrWhiteSpace(message)
                && message.StartsWith("[", StringComparison.Ordinal)
                && message.IndexOf(']') > 1)
            {
                return message;
            }

            return "[STDMODEL-002] " + (string.IsNullOrWhiteSpace(message) ? "Model generation failed." : message);
        }

        /// <summary>
        /// The four profile groups. This decides both support and the routing to GenerateProfile.
        /// </summary>
        internal static bool IsProfileProduct(StandardProductItem product)
        {
            return IsProductGroup(product, RectangularHollowProfileGroupCode)
                   || IsProductGroup(product, RoundHollowProfileGroupCode)
                   || IsProductGroup(product, EllipticalHollowProfileGroupCode)
                   || IsRolledSteelProfileProduct(product);
        }

        internal static bool IsRolledSteelProfileProduct(StandardProductItem product)
        {
            return IsProductGroup(product, ChannelProfileGroupCode)
                   || IsProductGroup(product, IBeamProfileGroupCode);
        }

        internal static bool IsRadialBearingProduct(StandardProductItem product)
        {
            return IsProductGroup(product, RadialBearingGroupCode);
        }

        internal static bool IsShaftRetainingRingProduct(StandardProductItem product)
        {
            return IsProductGroup(product, ShaftRetainingRingGroupCode);
        }

        internal static bool IsBoreRetainingRingProduct(StandardProductItem product)
        {
            return IsProductGroup(product, BoreRetainingRingGroupCode);
        }

        internal static bool IsRetainingRingProduct(StandardProductItem product)
        {
            return IsShaftRetainingRingProduct(product) || IsBoreRetainingRingProduct(product);
        }

        internal static bool IsPlasterboardScrewProduct(StandardProductItem product)
        {
            return IsProductGroup(product, PlasterboardScrewGroupCode);
        }

        /// <summary>
        /// A product with no group compares as an empty code and so matches none of the non-empty
        /// group codes. The product itself must not be null.
        /// </summary>
        private static bool IsProductGroup(StandardProductItem product, string expectedGroupCode)
        {
            return string.Equals(
                product.Group == null ? "" : product.Group.Code,
                expectedGroupCode,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An explicit file name in the options wins when it is not blank. Otherwise the name comes
        /// from the row parameters.
        /// </summary>
        private static string GetRequestedFileName(StandardProductItem product, StandardProductModelGenerationOptions options)
        {
            return options == null || string.IsNullOrWhiteSpace(options.FileName)
                ? GetRequestedFileName(product)
                : options.FileName;
        }

        /// <summary>
        /// Looks up the "file_name" parameter first and falls back to "filename" when that is
        /// blank. With no parameter set at all the result is an empty string.
        /// </summary>
        private static string GetRequestedFileName(StandardProductItem product)
        {
            StandardProductParameters parameters = product.Parameters;
            if (parameters == null)
            {
                return "";
            }

            string fileName = parameters.GetValue("file_name");
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            return parameters.GetValue("filename");
        }

        /// <summary>
        /// Used before generation to show a name. It ignores options, so an options FileName is not
        /// reflected here, and a null product gives an empty string.
        /// </summary>
        public static string GetSuggestedModelName(StandardProductItem product)
        {
            if (product == null)
            {
                return "";
            }

            return GeneratedModelSavePromptService.GetSuggestedBaseName(
                GetRequestedFileName(product),
                GetDefaultFileName(product));
        }

        /// <summary>
        /// A non-blank ProductCode is used as it is. Otherwise the standard number and name are
        /// joined with a space and trimmed. With no code, standard "ISO 4032" and name "M8" this
        /// gives "ISO 4032 M8"; with only the name it gives "M8"; with neither it gives an empty
        /// string.
        /// </summary>
        private static string GetDefaultFileName(StandardProductItem product)
        {
            if (!string.IsNullOrWhiteSpace(product.ProductCode))
            {
                return product.ProductCode;
            }

            string standardNumber = product.Standard != null ? product.Standard.StandardNumber : "";
            string name = product.Name ?? "";
            return (standardNumber + " " + name).Trim();
        }

        /// <summary>
        /// The single shape used for every failure: an Unknown target, empty names and all flags
        /// false.
        /// </summary>
        private static StandardProductModelGenerationResult CreateFailedResult(string message)
        {
            return new StandardProductModelGenerationResult(
                StandardProductModelGenerationStatus.Failed,
                message,
                "",
                "",
                StandardProductBuildTarget.Unknown,
                isNewPart: false,
                saveDialogOpened: false,
                isExtruded: false, isProfile: false);
        }
    }

    /// <summary>
    /// Sketch helpers shared by generators. Every failure throws InvalidOperationException with a
    /// bracketed WASHERGEN code, which Generate's diagnostic handling passes through unchanged.
    /// </summary>
    internal static class WasherSketchBuilder
    {
        /// <summary>
        /// Index handed to ReferencePlaneSelector to pick the plane the ring sketch is drawn on.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// The extrusion depth dimension is looked up under this name and renamed in
        /// SetBodyExtrusionNames.
        /// </summary>
        private const string ExtrusionDepthDimensionName = "D1";

        /// <summary>
        /// Outer diameter first, then inner, the same names and order used in
        /// AddCircleDiameterDimensions.
        /// </summary>
        internal static readonly string[] RingDimensionNames = { "d2", "d1" };

        /// <summary>
        /// Selects the front plane, opens a sketch and checks that it became active, then names it.
        /// It then draws two circles centred at the origin and fixes them with two diameter
        /// dimensions and two centre-to-origin coincidences. The incomplete-definition trace runs
        /// last, after the selection has been cleared.
        /// </summary>
        public static void CreateRingSketch(
            SldWorks application,
            ModelDoc2 model,
            double outerRadius,
            double innerRadius)
        {
            SelectFrontPlane(model);

            var sketchManager = model.SketchManager;
            sketchManager.InsertSketch(true);

            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[WASHERGEN-012] Failed to open the washer profile sketch.");
            }

            // The name actually applied is returned and kept for the definition trace at the end.
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");

            var outerCircle = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0, 0, outerRadius);
            var innerCircle = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0, 0, innerRadius);

            AddCircleDiameterDimensions(
                application,
                model,
                outerCircle,
                innerCircle,
                outerRadius);
            // The circles are drawn at the origin, but their centres are also made coincident with
            // the sketch origin so that position does not have to be carried by the dimensions
            // alone.
            AnchorCirclesToOrigin(model, outerCircle, innerCircle);

            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        private static void AddCircleDiameterDimensions(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment outerCircle,
            SketchSegment innerCircle,
            double outerRadius)
        {
            // Placement of the dimension text only, scaled from the outer radius. With an outer
            // radius of 0.01 the outer label goes at (0.0145, 0.007) and the inner one at the
            // mirrored (-0.0145, -0.007), so the two never overlap.
            double horizontalOffset = outerRadius * 1.45;
            double verticalOffset = outerRadius * 0.70;

            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddDiameterDimension(
                    model,
                    outerCircle,
                    horizontalOffset,
                    verticalOffset,
                    "d2");
                AddDiameterDimension(
                    model,
                    innerCircle,
                    -horizontalOffset,
                    -verticalOffset,
                    "d1");
            });
        }

        private static void AddDiameterDimension(
            ModelDoc2 model,
            SketchSegment circle,
            double x,
            double y,
            string name)
        {
            // The selection is cleared and the circle selected without appending, because
            // AddDiameterDimension2 dimensions whatever is selected.
            model.ClearSelection2(true);

            if (circle == null || !circle.Select4(false, null))
            {
                throw new InvalidOperationException("[WASHERGEN-010] Failed to select a washer sketch circle.");
            }

            object dimension = model.AddDiameterDimension2(x, y, 0);
            if (dimension == null)
            {
                throw new InvalidOperationException("[WASHERGEN-011] Failed to add a washer diameter dimension.");
            }

            // Renamed so that later code can refer to the diameters by d2 and d1.
            SketchConstraintBuilder.SetDimensionName(dimension, name);
            model.ClearSelection2(true);
        }

        private static void AnchorCirclesToOrigin(ModelDoc2 model, SketchSegment outerCircle, SketchSegment innerCircle)
        {
            AnchorCircleCenter(model, outerCircle);
            AnchorCircleCenter(model, innerCircle);
        }

        /// <summary>
        /// The segment must be a SketchArc to yield a centre point. The centre is selected alone,
        /// the sketch origin is appended, and the coincident constraint then applies to exactly
        /// those two items.
        /// </summary>
        private static void AnchorCircleCenter(ModelDoc2 model, SketchSegment circle)
        {
            var arc = circle as SketchArc;
            var center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException("[WASHERGEN-016] Failed to resolve a washer circle center point.");
            }

            model.ClearSelection2(true);

            if (!center.Select4(false, null))
            {
                throw new InvalidOperationException("[WASHERGEN-017] Failed to select a washer circle center point.");
            }

            // Appending keeps the centre point in the selection alongside the origin.
            if (!SelectSketchOrigin(model, append: true))
            {
                throw new InvalidOperationException("[WASHERGEN-015] Failed to select the sketch origin for the washer anchor.");
            }

            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        private static bool SelectSketchOrigin(ModelDoc2 model, bool append)
        {
            // Selects the sketch origin point by entity type at (0, 0, 0), optionally adding it to
            // the current selection.
            return model.Extension.SelectByID2("", "EXTSKETCHPOINT", 0, 0, 0, append, 0, null, 0);
        }

        /// <summary>
        /// Throws when no plane is found or it cannot be selected. The selection is cleared first
        /// so that only this plane is selected when the sketch is inserted.
        /// </summary>
        private static void SelectFrontPlane(ModelDoc2 model)
        {
            var frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            if (frontPlane == null)
            {
                throw new InvalidOperationException("[WASHERGEN-009] No reference plane found in the new part document.");
            }

            model.ClearSelection2(true);

            if (!frontPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[WASHERGEN-014] Failed to select the front reference plane.");
            }
        }

        /// <summary>
        /// Renames the feature to BodyExtrusion and its D1 depth dimension to the caller's name, so
        /// dimensions across families can be addressed by the same names.
        /// </summary>
        public static void SetBodyExtrusionNames(ModelDoc2 model, Feature extrusion, string depthName)
        {
            SketchDefinitionTools.SetFeatureName(model, extrusion, "BodyExtrusion");
            SketchDefinitionTools.SetFeatureDimensionName(extrusion, ExtrusionDepthDimensionName, depthName);
        }

        /// <summary>
        /// Joins the point taken with false on each segment to the point taken with true on the
        /// next, wrapping from the last segment back to the first. With four segments the pairs are
        /// 0→1, 1→2, 2→3 and 3→0. An empty array adds nothing, and a single segment is joined to
        /// itself.
        /// </summary>
        public static void ConnectClosedContour(ModelDoc2 model, SketchSegment[] segments)
        {
            for (int index = 0; index < segments.Length; index++)
            {
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(segments[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(segments[(index + 1) % segments.Length], true));
            }
        }

        /// <summary>
        /// Puts the axis midpoint on the origin, applies the given orientation relation, and then
        /// places the axis's true-side point on startSide and its false-side point on endSide.
        /// </summary>
        public static void AddCenterAxisRelations(
            ModelDoc2 model,
            SketchSegment axis,
            string orientation,
            SketchSegment startSide,
            SketchSegment endSide)
        {
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, orientation);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, true),
                startSide);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(axis, false),
                endSide);
        }

        /// <summary>
        /// With second null, only the first segment is selected and the dimension applies to it
        /// alone. The (x, y) text location is mapped into model space through GetTopPlaneLocation.
        /// </summary>
        public static void AddTopPlaneDimension(
            ModelDoc2 model,
            SketchSegment first,
            SketchSegment second,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(first, false);
            if (second != null)
            {
                SketchConstraintBuilder.SelectSegment(second, true);
            }

            SketchConstraintBuilder.AddSelectionDimension(
                model,
                GetTopPlaneLocation(x, y),
                name);
        }

        /// <summary>
        /// Maps sketch coordinates to a model point with y negated into Z and zero height, so
        /// (0.02, 0.005) becomes (0.02, 0, -0.005).
        /// </summary>
        internal static double[] GetTopPlaneLocation(double x, double y)
        {
            return new[] { x, 0, -y };
        }
    }
}
