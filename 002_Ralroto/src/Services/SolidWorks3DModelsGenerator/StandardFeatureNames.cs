/*
 * Collects the string names for sketches, features, planes, axes and patterns in one place, with a
 * helper for building numbered names. Each constant's value is its own identifier, and no two
 * constants share a value. Most names come as a Profile sketch paired with a Cut, Revolve or
 * Extrusion feature under a shared prefix. Changing a value changes the text at every place the
 * constant is passed.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class StandardFeatureNames
    {
        /// <summary>
        /// Body names come as one profile with two feature names, Revolve and Extrusion, rather
        /// than a single pair.
        /// </summary>
        public const string BodyProfile = "BodyProfile";

        public const string BodyRevolve = "BodyRevolve";

        public const string BodyExtrusion = "BodyExtrusion";

        /// <summary>
        /// Each Profile and Cut pair shares its prefix; rename both members together so the pairing
        /// stays readable.
        /// </summary>
        public const string SocketProfile = "SocketProfile";

        public const string SocketCut = "SocketCut";

        public const string HexagonProfile = "HexagonProfile";

        public const string HexagonCut = "HexagonCut";

        /// <summary>
        /// EndChamfer stands apart from the EndChamferProfile and EndChamferCut pair, so all three
        /// values differ.
        /// </summary>
        public const string ThreadCosmetic = "ThreadCosmetic";

        public const string EndChamfer = "EndChamfer";

        public const string EndChamferProfile = "EndChamferProfile";

        public const string EndChamferCut = "EndChamferCut";

        public const string CornerFillet = "CornerFillet";

        /// <summary>
        /// Axis names such as this one carry no Profile or Cut partner.
        /// </summary>
        public const string SeatingAxis = "SeatingAxis";

        /// <summary>
        /// The tube, channel and beam profiles share the single ProfileExtrusion name below rather
        /// than each having its own extrusion constant.
        /// </summary>
        public const string RectangularTubeProfile = "RectangularTubeProfile";

        public const string RoundTubeProfile = "RoundTubeProfile";

        public const string EllipticalTubeProfile = "EllipticalTubeProfile";

        public const string ChannelProfile = "ChannelProfile";

        public const string IBeamProfile = "IBeamProfile";

        public const string ProfileExtrusion = "ProfileExtrusion";

        /// <summary>
        /// Slot and taper names follow the Profile and Cut pattern.
        /// </summary>
        public const string SlotProfile = "SlotProfile";

        public const string SlotCut = "SlotCut";

        public const string TaperProfile = "TaperProfile";

        public const string TaperCut = "TaperCut";

        /// <summary>
        /// The left and right variants differ only by prefix, and each side has its own hole and
        /// notch pair.
        /// </summary>
        public const string LeftLugHoleProfile = "LeftLugHoleProfile";

        public const string LeftLugHoleCut = "LeftLugHoleCut";

        public const string RightLugHoleProfile = "RightLugHoleProfile";

        public const string RightLugHoleCut = "RightLugHoleCut";

        public const string LeftLugNotchProfile = "LeftLugNotchProfile";

        public const string LeftLugNotchCut = "LeftLugNotchCut";

        public const string RightLugNotchProfile = "RightLugNotchProfile";

        public const string RightLugNotchCut = "RightLugNotchCut";

        /// <summary>
        /// The numbered Face1 and Face2 names give the same text GetIndexedName builds from "Face",
        /// 1 or 2, and the operation suffix.
        /// </summary>
        public const string Face1ChamferProfile = "Face1ChamferProfile";

        public const string Face1ChamferCut = "Face1ChamferCut";

        public const string Face2ChamferProfile = "Face2ChamferProfile";

        public const string Face2ChamferCut = "Face2ChamferCut";

        public const string Face1SeatProfile = "Face1SeatProfile";

        public const string Face1SeatCut = "Face1SeatCut";

        public const string Face2SeatProfile = "Face2SeatProfile";

        public const string Face2SeatCut = "Face2SeatCut";

        /// <summary>
        /// Collar uses Revolve while Wing uses Extrusion, each paired with its own profile.
        /// </summary>
        public const string CollarProfile = "CollarProfile";

        public const string CollarRevolve = "CollarRevolve";

        public const string WingProfile = "WingProfile";

        public const string WingExtrusion = "WingExtrusion";

        /// <summary>
        /// WingTaper is a separate pair from the Taper names above, so the values do not collide.
        /// </summary>
        public const string WingTaperProfile = "WingTaperProfile";

        public const string WingTaperCut = "WingTaperCut";

        /// <summary>
        /// Thread hole and entry names follow the Profile and Cut pattern.
        /// </summary>
        public const string ThreadHoleProfile = "ThreadHoleProfile";

        public const string ThreadHoleCut = "ThreadHoleCut";

        public const string EntryProfile = "EntryProfile";

        public const string EntryCut = "EntryCut";

        /// <summary>
        /// Eye names pair a profile with a revolve, and seat trim with a cut.
        /// </summary>
        public const string EyeProfile = "EyeProfile";

        public const string EyeRevolve = "EyeRevolve";

        public const string SeatTrimProfile = "SeatTrimProfile";

        public const string SeatTrimCut = "SeatTrimCut";

        /// <summary>
        /// The recess tick has a third name for its pattern alongside its profile and cut.
        /// </summary>
        public const string RecessConeProfile = "RecessConeProfile";

        public const string RecessConeCut = "RecessConeCut";

        public const string RecessTickProfile = "RecessTickProfile";

        public const string RecessTickCut = "RecessTickCut";

        public const string RecessTickPattern = "RecessTickPattern";

        /// <summary>
        /// The wire names include a path profile, an end plane, a profile and a sweep, beyond the
        /// usual pair.
        /// </summary>
        public const string SplitPinHoleProfile = "SplitPinHoleProfile";

        public const string SplitPinHoleCut = "SplitPinHoleCut";

        public const string WirePathProfile = "WirePathProfile";

        public const string WireEndPlane = "WireEndPlane";

        public const string WireProfile = "WireProfile";

        public const string WireSweep = "WireSweep";

        /// <summary>
        /// Countersink names follow the Profile and Cut pattern.
        /// </summary>
        public const string CountersinkProfile = "CountersinkProfile";

        public const string CountersinkCut = "CountersinkCut";

        /// <summary>
        /// These shank, flute, head and point names include planes, sweeps, lofts and patterns
        /// besides the Profile and Cut pairs.
        /// </summary>
        public const string NailAxis = "NailAxis";

        public const string ShankPlane = "ShankPlane";

        public const string ShankProfile = "ShankProfile";

        public const string ShankPathProfile = "ShankPathProfile";

        public const string ShankExtrusion = "ShankExtrusion";

        public const string ShankSweep = "ShankSweep";

        public const string FlutePlane = "FlutePlane";

        public const string FluteProfile = "FluteProfile";

        public const string FluteCut = "FluteCut";

        public const string FlutePattern = "FlutePattern";

        public const string HeadProfile = "HeadProfile";

        public const string HeadRevolve = "HeadRevolve";

        /// <summary>
        /// HeadLoft and HeadSection have no Profile partner, unlike HeadProfile and HeadRevolve.
        /// </summary>
        public const string HeadLoft = "HeadLoft";

        public const string HeadSection = "HeadSection";

        public const string HeadBevelProfile = "HeadBevelProfile";

        public const string HeadBevelCut = "HeadBevelCut";

        public const string PointFacetProfile = "PointFacetProfile";

        public const string PointFacetCut = "PointFacetCut";

        public const string PointPattern = "PointPattern";

        /// <summary>
        /// The bearing names pair each profile with a revolve; RollingElement adds a pattern name.
        /// </summary>
        public const string BearingAxis = "BearingAxis";

        public const string EnvelopeProfile = "EnvelopeProfile";

        public const string EnvelopeRevolve = "EnvelopeRevolve";

        public const string InnerRingProfile = "InnerRingProfile";

        public const string InnerRingRevolve = "InnerRingRevolve";

        public const string OuterRingProfile = "OuterRingProfile";

        public const string OuterRingRevolve = "OuterRingRevolve";

        public const string RollingTrackProfile = "RollingTrackProfile";

        public const string RollingTrackRevolve = "RollingTrackRevolve";

        public const string RollingElementProfile = "RollingElementProfile";

        public const string RollingElementRevolve = "RollingElementRevolve";

        public const string RollingElementPattern = "RollingElementPattern";

        /// <summary>
        /// Outline and housing names pair a profile with a revolve.
        /// </summary>
        public const string OutlineProfile = "OutlineProfile";

        public const string OutlineRevolve = "OutlineRevolve";

        public const string HousingProfile = "HousingProfile";

        public const string HousingRevolve = "HousingRevolve";

        /// <summary>
        /// Symbol is a single bare name with no suffix.
        /// </summary>
        public const string Symbol = "Symbol";

        /// <summary>
        /// The two face planes are separate names, so each can be told apart.
        /// </summary>
        public const string BackFacePlane = "BackFacePlane";

        public const string FrontFacePlane = "FrontFacePlane";

        /// <summary>
        /// The screw names add planes, helix, path and turns entries to the core profile and
        /// revolve.
        /// </summary>
        public const string ScrewAxis = "ScrewAxis";

        public const string UnderHeadPlane = "UnderHeadPlane";

        public const string CoreProfile = "CoreProfile";

        public const string CoreRevolve = "CoreRevolve";

        public const string ThreadCurvePlane = "ThreadCurvePlane";

        public const string ThreadPathPlane = "ThreadPathPlane";

        public const string ThreadHelix = "ThreadHelix";

        public const string ThreadPath = "ThreadPath";

        public const string ThreadTurns = "ThreadTurns";

        /// <summary>
        /// PointProfile and PointCut are distinct from PointFacetProfile and PointFacetCut above.
        /// </summary>
        public const string PointProfile = "PointProfile";

        public const string PointCut = "PointCut";

        public const string RecessWing = "RecessWing";

        /// <summary>
        /// DrillFlute names are separate from the Flute names, so the values do not overlap.
        /// </summary>
        public const string DrillFluteProfile = "DrillFluteProfile";

        public const string DrillFluteCut = "DrillFluteCut";

        public const string DrillFlutePattern = "DrillFlutePattern";

        /// <summary>
        /// Thread1Cosmetic and Thread2Cosmetic match what GetIndexedName builds from "Thread", 1 or
        /// 2, and "Cosmetic".
        /// </summary>
        public const string FullThread = "FullThread";

        public const string Thread1Cosmetic = "Thread1Cosmetic";

        public const string Thread2Cosmetic = "Thread2Cosmetic";

        /// <summary>
        /// Counterbore, exit taper and spring pin hole names follow the Profile and Cut pattern.
        /// </summary>
        public const string CounterboreProfile = "CounterboreProfile";

        public const string CounterboreCut = "CounterboreCut";

        public const string ExitTaperProfile = "ExitTaperProfile";

        public const string ExitTaperCut = "ExitTaperCut";

        public const string SpringPinHoleProfile = "SpringPinHoleProfile";

        public const string SpringPinHoleCut = "SpringPinHoleCut";

        /// <summary>
        /// RingAxis is a lone axis name, like the other axis constants.
        /// </summary>
        public const string RingAxis = "RingAxis";

        /// <summary>
        /// Concatenates the parts with no separator. For example, ("Face", 1, "ChamferCut") gives
        /// "Face1ChamferCut", the same text as that constant. A null part or operation adds
        /// nothing, so (null, 2, "Cut") gives "2Cut".
        /// </summary>
        public static string GetIndexedName(string part, int index, string operation)
        {
            return part + index + operation;
        }
    }
}
