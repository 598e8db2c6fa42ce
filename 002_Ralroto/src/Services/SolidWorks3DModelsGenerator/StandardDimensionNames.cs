/*
 * Collects, as compile-time string constants, the names used to look up dimensions in SolidWorks
 * models. General names sit at the top level, and names for a single product family sit in nested
 * classes. Many constants hold the same string, so at run time they cannot be told apart, and the
 * part they address depends only on the model being edited. A name such as Height can appear both
 * at the top level and in a nested class with a different value, and the qualifying class decides
 * which one a caller gets.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // These are stable custom dimension locators embedded in each SolidWorks model.
    internal static class StandardDimensionNames
    {
        /// <summary>
        /// Holds the same string "B" as CollarDiameter, so either constant finds whatever dimension
        /// the current model names "B".
        /// </summary>
        public const string BearingWidth = "B";
        /// <summary>
        /// Top-level BoltLength, NailLength, PinLength, ScrewLength and ShoulderLength all hold
        /// "l", and so do ParallelKeys.Length and Studs.Length. Editing one of them moves only that
        /// constant; the rest keep addressing "l".
        /// </summary>
        public const string BoltLength = "l";
        /// <summary>
        /// Six top-level constants hold lowercase "d", from BoreDiameter to ThreadDiameter. They
        /// differ from OuterDiameter's "D" only by letter case, so the two stay distinct only where
        /// names are compared case-sensitively.
        /// </summary>
        public const string BoreDiameter = "d";
        /// <summary>
        /// ChamferMin, EndRadius, UnderHeadRadius and EyeBolts.UndercutRadius all resolve to "r".
        /// </summary>
        public const string ChamferMin = "r";
        public const string CollarDiameter = "B";
        /// <summary>
        /// Holds the same "e" as HeadChamfer, WidthAcrossCorners, WingSpan and TSlotNuts.BaseWidth.
        /// </summary>
        public const string CollarHeight = "e";
        /// <summary>
        /// CounterboreDepth "t3" and CounterboreDiameter "d3" share the suffix 3, as
        /// InternalThreadLength "t1" and DrillDepth "t2" use the other t-numbers.
        /// </summary>
        public const string CounterboreDepth = "t3";
        /// <summary>
        /// Five top-level constants hold "d3": CounterboreDiameter, EyeOuterDiameter,
        /// FreeInnerDiameter, FreeOuterDiameter and NutTopDiameter.
        /// ParallelKeys.RetainingHoleDiameter and Threads.BoltMinorDiameter repeat it.
        /// </summary>
        public const string CounterboreDiameter = "d3";
        public const string DrillDepth = "t2";
        public const string EndRadius = "r";
        public const string EyeInnerDiameter = "E";
        /// <summary>
        /// Holds "b", as do RadialWidth, SideWidth and ThreadLength, along with OpenProfiles.Width,
        /// ParallelKeys.Width and Springs.SectionWidth.
        /// </summary>
        public const string EyeLength = "b";
        public const string EyeOuterDiameter = "d3";
        public const string EyeSectionDiameter = "F";
        public const string EyeWidthMax = "c";
        public const string FreeInnerDiameter = "d3";
        /// <summary>
        /// Uppercase "L" is used only in this name and in ParallelBlocks.Length and
        /// Profiles.Length. Lowercase "l" is the common length name.
        /// </summary>
        public const string FreeLength = "L0";
        public const string FreeOuterDiameter = "d3";
        public const string GrooveDiameter = "d2";
        public const string HeadChamfer = "e";
        public const string HeadDiameter = "dk";
        public const string HeadHeight = "k";
        public const string HeadTopRadius = "rf";
        /// <summary>
        /// Top-level Height is "m", the same value as RecessDiameter and HexNuts.BodyHeight.
        /// ConicalSpringWashers.Height is "h", and a caller gets that value only by qualifying the
        /// name with the nested class.
        /// </summary>
        public const string Height = "m";
        public const string HoleEndDistance = "le";
        public const string HoleHeadDistance = "lh";
        public const string InnerDiameter = "d";
        public const string InternalThreadDiameter = "d2";
        public const string InternalThreadLength = "t1";
        /// <summary>
        /// LegOffsetMax, LugWidth, OpeningWidth, SideLength and ThreadEndChamfer all hold "a".
        /// ParallelKeys.ExitTaperHeight, SpringPins.ChamferLength and TSlotNuts.NeckWidth also use
        /// it.
        /// </summary>
        public const string LegOffsetMax = "a";
        public const string LugHoleDiameter = "d5";
        public const string LugWidth = "a";
        public const string NailHeadDiameter = "dh";
        /// <summary>
        /// Differs from NailHeadDiameter "dh" only by the case of its first letter.
        /// Nails.HeadMajorDiameter uses the separate string "Dh_max".
        /// </summary>
        public const string NailHeadDiameterMajor = "Dh";
        public const string NailLength = "l";
        public const string NeckDiameter = "dg";
        public const string NutBaseDiameter = "d2";
        public const string NutTopDiameter = "d3";
        public const string OpeningWidth = "a";
        /// <summary>
        /// Several families use their own value for this name: Bearings "D_o", Springs "D_e",
        /// Washers "d2", RoundSlottedNuts "dk" and ORings "OuterDiameter". Profiles.OuterDiameter
        /// keeps "D".
        /// </summary>
        public const string OuterDiameter = "D";
        public const string OverallHeight = "h";
        public const string PinDiameter = "d";
        public const string PinLength = "l";
        public const string PointChamfer = "c";
        public const string PointDiameter = "dp";
        public const string PointLength = "z";
        public const string RadialWidth = "b";
        public const string RecessDiameter = "m";
        public const string ScrewLength = "l";
        /// <summary>
        /// "d1" is shared with SplitPinHoleDiameter, HexNuts.SeatDiameter, ORings.InnerDiameter,
        /// SpringPins.Diameter and Washers.InnerDiameter.
        /// </summary>
        public const string ShaftDiameter = "d1";
        public const string ShankDiameter = "d";
        /// <summary>
        /// ShankDiameterMajor equals OuterDiameter ("D"), and ShankDiameterMax equals ShankDiameter
        /// ("d"). At this level the Major and Max variants therefore name nothing new, while
        /// Nails.ShankMajorDiameter uses "D_max".
        /// </summary>
        public const string ShankDiameterMajor = "D";
        public const string ShankDiameterMax = "d";
        /// <summary>
        /// Uppercase "H" here matches ParallelBlocks.Height and Profiles.Height, not any top-level
        /// height.
        /// </summary>
        public const string ShankLength = "H";
        public const string ShoulderDiameter = "ds";
        public const string ShoulderLength = "l";
        public const string SideLength = "a";
        public const string SideWidth = "b";
        public const string SocketDepth = "t";
        /// <summary>
        /// SocketSize, Thickness, WidthAcrossFlats and SpringPins.WallThickness all resolve to "s".
        /// </summary>
        public const string SocketSize = "s";
        public const string SplitPinHoleDiameter = "d1";
        public const string Thickness = "s";
        public const string ThreadDiameter = "d";
        public const string ThreadEndChamfer = "a";
        public const string ThreadLength = "b";
        /// <summary>
        /// ThreadPitch is the only constant whose value is "P".
        /// </summary>
        public const string ThreadPitch = "P";
        public const string UnderHeadRadius = "r";
        public const string WidthAcrossCorners = "e";
        public const string WidthAcrossFlats = "s";
        /// <summary>
        /// WingRootThickness "g2" and WingTipThickness "g1" are the only values that begin with g.
        /// </summary>
        public const string WingRootThickness = "g2";
        public const string WingSpan = "e";
        public const string WingTipThickness = "g1";

        /// <summary>
        /// Bearing names mix underscored forms such as "D_pw" with plain words. None of them equals
        /// a top-level value, so Bearings.OuterDiameter "D_o" never reaches the dimension that
        /// top-level OuterDiameter "D" does.
        /// </summary>
        internal static class Bearings
        {
            public const string OuterDiameter = "D_o";
            public const string PitchDiameter = "D_pw";
            public const string RollingElementDiameter = "D_w";
            public const string RollerLength = "L_w";
            public const string ShoulderDiameter = "ShoulderDiameter";
            public const string GrooveRadius = "GrooveRadius";
            public const string PitchRadius = "PitchRadius";
            public const string RacewayRadius = "RacewayRadius";
            public const string BallRadius = "BallRadius";
            public const string RollerRadius = "RollerRadius";
            public const string WallThickness = "WallThickness";
            public const string FrameInnerRadius = "FrameInnerRadius";
            public const string FrameOuterRadius = "FrameOuterRadius";
            public const string FrameWidth = "FrameWidth";
        }

        /// <summary>
        /// GapWidth, BackSectorWidth, LugTipRadius and LugRootRadius hold the same strings here as
        /// in ShaftRetainingRings. The lug span and lug edge names differ between the two classes.
        /// </summary>
        internal static class BoreRetainingRings
        {
            public const string InnerRadius = "InnerRadius";
            public const string InnerCenterOffset = "InnerCenterOffset";
            public const string GapWidth = "GapWidth";
            public const string BackSectorWidth = "BackSectorWidth";
            public const string LugSpanAngle = "LugSpanAngle";
            public const string LugInnerEdgeLength = "LugInnerEdgeLength";
            public const string LugTipRadius = "LugTipRadius";
            public const string LugRootRadius = "LugRootRadius";
        }

        /// <summary>
        /// HolePosition is the only name in this class and appears in no other class.
        /// </summary>
        internal static class ClevisPins
        {
            public const string HolePosition = "HolePosition";
        }

        /// <summary>
        /// Overrides top-level Height "m" with "h" for this family.
        /// </summary>
        internal static class ConicalSpringWashers
        {
            public const string Height = "h";
        }

        /// <summary>
        /// Each value here equals its constant name. HexNuts.SecondChamferAngle and
        /// WingNuts.SecondCutOverrun add "_2" to ChamferAngle and CutOverrun.
        /// </summary>
        internal static class Construction
        {
            public const string ChamferAngle = "ChamferAngle";
            public const string HeadChamferAngle = "HeadChamferAngle";
            public const string PointAngle = "PointAngle";
            public const string CornerDiameter = "CornerDiameter";
            public const string ToolRadius = "ToolRadius";
            public const string CutOverrun = "CutOverrun";
            public const string AxisLength = "AxisLength";
            public const string AxisOffset = "AxisOffset";
        }

        /// <summary>
        /// PlasterboardScrews repeats RecessDepth and BottomSpan with the same strings as this
        /// class.
        /// </summary>
        internal static class CrossRecesses
        {
            public const string RecessDepth = "RecessDepth";
            public const string BottomSpan = "BottomSpan";
            public const string ConeAngle = "ConeAngle";
            public const string TickDepth = "TickDepth";
            public const string TickSpan = "TickSpan";
            public const string TickBottomSpan = "TickBottomSpan";
        }

        /// <summary>
        /// UndercutRadius reuses the top-level radius name "r". The other two entries are
        /// spelled-out names.
        /// </summary>
        internal static class EyeBolts
        {
            public const string UndercutRadius = "r";
            public const string ThreadStartDistance = "ThreadStartDistance";
            public const string SeatTrimWidth = "SeatTrimWidth";
        }

        /// <summary>
        /// Holds "ds", the same string as top-level ShoulderDiameter.
        /// </summary>
        internal static class HexBolts
        {
            public const string UnthreadedShankDiameter = "ds";
        }

        /// <summary>
        /// SeatRadius "R" equals WingNuts.TipRadius. BodyHeight "m" equals top-level Height.
        /// </summary>
        internal static class HexNuts
        {
            public const string SeatRadius = "R";
            public const string SeatDiameter = "d1";
            public const string BodyHeight = "m";
            public const string SecondChamferAngle = "ChamferAngle_2";
            public const string ChamferDepth = "ChamferDepth";
        }

        /// <summary>
        /// DrillPointAngle also appears in ParallelKeys with the same string.
        /// </summary>
        internal static class InternalThreadPins
        {
            public const string LeadAngle = "LeadAngle";
            public const string DrillDiameter = "DrillDiameter";
            public const string CountersinkAngle = "CountersinkAngle";
            public const string DrillPointAngle = "DrillPointAngle";
        }

        internal static class Nails
        {
            // Catalog-backed overall diameters for modeled steel nail families.
            public const string ShankMajorDiameter = "D_max";
            /// <summary>
            /// Differs from top-level NailHeadDiameterMajor "Dh" by its "_max" suffix, so the two
            /// address different dimensions.
            /// </summary>
            public const string HeadMajorDiameter = "Dh_max";
            /// <summary>
            /// Holds "HeadHeight", unlike top-level HeadHeight "k". PlasterboardScrews.HeadHeight
            /// repeats this string.
            /// </summary>
            public const string HeadHeight = "HeadHeight";
            public const string HeadThickness = "HeadThickness";
            public const string HeadRise = "HeadRise";
            public const string CapDiameter = "CapDiameter";
            public const string CapHeight = "CapHeight";
            public const string CupRecessDiameter = "CupRecessDiameter";
            public const string CupRecessDepth = "CupRecessDepth";
            public const string FluteDiameter = "FluteDiameter";
            public const string FluteOffset = "FluteOffset";
            public const string ShankStart = "ShankStart";
            public const string TipPosition = "TipPosition";
            public const string BevelAngle = "BevelAngle";
            public const string BevelOffset = "BevelOffset";
            public const string CutLength = "CutLength";
            public const string CutHeight = "CutHeight";
            public const string CutWidth = "CutWidth";
        }

        /// <summary>
        /// InnerDiameter is "d1" here but "d" at the top level. CrossSectionDiameter "d2" equals
        /// top-level GrooveDiameter.
        /// </summary>
        internal static class ORings
        {
            public const string InnerDiameter = "d1";
            public const string CrossSectionDiameter = "d2";
            public const string CenterlineDiameter = "CenterlineDiameter";
            public const string OuterDiameter = "OuterDiameter";
        }

        /// <summary>
        /// Unlike Profiles, these names are lowercase: Height "h" against "H", and Width "b"
        /// against "B".
        /// </summary>
        internal static class OpenProfiles
        {
            public const string Height = "h";
            public const string Width = "b";
            public const string WebThickness = "tw";
            public const string FlangeThickness = "tf";
            public const string RootRadius = "r1";
            public const string ToeRadius = "r2";
            public const string FlangeSlope = "slope";
            public const string ThicknessOffset = "x";
        }

        /// <summary>
        /// Length, Width and Height here hold the same uppercase strings as Profiles does.
        /// </summary>
        internal static class ParallelBlocks
        {
            public const string Length = "L";
            public const string Width = "B";
            public const string Height = "H";
        }

        /// <summary>
        /// RetainingHoleDiameter "d3" and CounterboreDiameter "d4" differ from the top-level
        /// CounterboreDiameter "d3".
        /// </summary>
        internal static class ParallelKeys
        {
            public const string Width = "b";
            public const string Height = "h";
            public const string Length = "l";
            public const string RetainingHoleDiameter = "d3";
            public const string CounterboreDiameter = "d4";
            public const string SpringPinHoleDiameter = "d6";
            public const string SpringPinHoleDepth = "t4";
            public const string ExitTaperHeight = "a";
            public const string ExitTaperAngle = "TaperAngle";
            public const string DrillPointAngle = "DrillPointAngle";
            public const string RetainingHoleSpacing = "RetainingHoleSpacing";
            public const string JackingThreadSpacing = "JackingThreadSpacing";
        }

        /// <summary>
        /// Mixes the standard "d2" with spelled-out names. HeadHeight, RecessDepth, BottomSpan,
        /// CutHeight and CutLength match strings in other classes.
        /// </summary>
        internal static class PlasterboardScrews
        {
            public const string RootDiameter = "d2";
            public const string TopDiameter = "TopDiameter";
            public const string RimHeight = "RimHeight";
            public const string HeadHeight = "HeadHeight";
            public const string HeadAngle = "HeadAngle";
            public const string NeckAngle = "NeckAngle";
            public const string PilotAngle = "PilotAngle";
            public const string PilotDiameter = "PilotDiameter";
            public const string PilotLength = "PilotLength";
            public const string DrillTipAngle = "DrillTipAngle";
            public const string CutHeight = "CutHeight";
            public const string CutLength = "CutLength";
            public const string RecessDepth = "RecessDepth";
            public const string TopSpan = "TopSpan";
            public const string BottomSpan = "BottomSpan";
            public const string FluteStart = "FluteStart";
            public const string FluteLength = "FluteLength";
            public const string FluteWeb = "FluteWeb";
            public const string FluteHeight = "FluteHeight";
            public const string ThreadStart = "ThreadStart";
            public const string BaseRadius = "BaseRadius";
            public const string CrestRadius = "CrestRadius";
            public const string BaseWidth = "BaseWidth";
            public const string CrestFlat = "CrestFlat";
        }

        /// <summary>
        /// WallThickness is "T" here but "WallThickness" in Bearings.
        /// </summary>
        internal static class Profiles
        {
            public const string Length = "L";
            public const string Height = "H";
            public const string Width = "B";
            public const string WallThickness = "T";
            public const string OuterCornerRadius = "r_o";
            public const string InnerCornerRadius = "r_i";
            public const string OuterDiameter = "D";
        }

        internal static class RetainingWashers
        {
            public const string UndercutRadius = "UndercutRadius";
            public const string ArmEndRadius = "ArmEndRadius";
            public const string ProngWidth = "ProngWidth";
            public const string UndercutEndHeight = "UndercutEndHeight";
        }

        /// <summary>
        /// OuterDiameter "dk" equals top-level HeadDiameter, and SlotDepth "t" equals SocketDepth.
        /// </summary>
        internal static class RoundSlottedNuts
        {
            public const string OuterDiameter = "dk";
            public const string SlotWidth = "n";
            public const string SlotDepth = "t";
            public const string EntryDiameter = "da";
            public const string EntryAngle = "EntryAngle";
            public const string OuterChamfer = "OuterChamfer";
        }

        /// <summary>
        /// SocketFaceDiameter "d_f" appears nowhere else.
        /// </summary>
        internal static class SetScrews
        {
            public const string SocketFaceDiameter = "d_f";
            public const string CupAngle = "CupAngle";
        }

        /// <summary>
        /// Adds LugHoleOffset and LugHoleDepth to the names shared with BoreRetainingRings.
        /// </summary>
        internal static class ShaftRetainingRings
        {
            public const string OuterRadius = "OuterRadius";
            public const string OuterCenterOffset = "OuterCenterOffset";
            public const string GapWidth = "GapWidth";
            public const string BackSectorWidth = "BackSectorWidth";
            public const string LugSpan = "LugSpan";
            public const string LugBottomLength = "LugBottomLength";
            public const string LugTipRadius = "LugTipRadius";
            public const string LugRootRadius = "LugRootRadius";
            public const string LugHoleOffset = "LugHoleOffset";
            public const string LugHoleDepth = "LugHoleDepth";
        }

        internal static class SocketScrews
        {
            public const string HeadAngle = "HeadAngle";
            public const string TheoreticalHeadDiameter = "dk_theor";
        }

        internal static class SplitPins
        {
            public const string FlatOffset = "FlatOffset";
        }

        /// <summary>
        /// SlotWidth and SlotHeight hold the same strings as in Washers.
        /// </summary>
        internal static class SpringPins
        {
            public const string Diameter = "d1";
            public const string WallThickness = "s";
            public const string ChamferLength = "a";
            public const string SlotWidth = "SlotWidth";
            public const string SlotHeight = "SlotHeight";
        }

        /// <summary>
        /// HelixHeight is the word "Height", which differs from both top-level "m" and
        /// ConicalSpringWashers "h". WireDiameter "d" equals top-level ShankDiameter.
        /// </summary>
        internal static class Springs
        {
            public const string MeanDiameter = "D_m";
            public const string OuterDiameter = "D_e";
            public const string InnerDiameter = "D_i";
            public const string WireDiameter = "d";
            public const string TotalCoils = "n_t";
            public const string SectionWidth = "b";
            public const string SectionHeight = "h";
            public const string Station = "Station";
            public const string ActiveCoils = "n";
            public const string PlaneOffset = "Offset";
            public const string HelixHeight = "Height";
            public const string CutWidth = "CutWidth";
            public const string FreeSidePosition = "FreeSidePosition";
        }

        internal static class Studs
        {
            public const string Length = "l";
        }

        internal static class TSlotNuts
        {
            public const string BaseWidth = "e";
            public const string NeckWidth = "a";
            public const string BaseHeight = "k";
            public const string BaseChamfer = "f";
        }

        /// <summary>
        /// NutMinorDiameter "D1" differs from the common "d1" only by case. RunOut "x" equals
        /// OpenProfiles.ThicknessOffset.
        /// </summary>
        internal static class Threads
        {
            public const string NutMinorDiameter = "D1";
            public const string BoltMinorDiameter = "d3";
            public const string RunOut = "x";
        }

        /// <summary>
        /// OuterDiameter "d2" equals top-level GrooveDiameter. TaperAngle and CutWidth match
        /// ParallelKeys.ExitTaperAngle and Springs.CutWidth.
        /// </summary>
        internal static class Washers
        {
            public const string InnerDiameter = "d1";
            public const string OuterDiameter = "d2";
            public const string SlotWidth = "SlotWidth";
            public const string SlotAngle = "SlotAngle";
            public const string SlotHeight = "SlotHeight";
            public const string TaperAngle = "TaperAngle";
            public const string ThickEdge = "ThickEdge";
            public const string CutWidth = "CutWidth";
        }

        /// <summary>
        /// TipRadius "R" equals HexNuts.SeatRadius.
        /// </summary>
        internal static class WingNuts
        {
            public const string TipRadius = "R";
            public const string SpanLineLength = "SpanLineLength";
            public const string SpanLineGap = "SpanLineGap";
            public const string HeightLineLength = "HeightLineLength";
            public const string SecondCutOverrun = "CutOverrun_2";
        }
    }
}
