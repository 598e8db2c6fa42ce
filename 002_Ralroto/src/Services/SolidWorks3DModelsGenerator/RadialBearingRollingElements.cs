/*
 * Maps rolling-element parameter text to the enum, ignoring case and surrounding spaces. "roller"
 * and "needle" both give Roller. Anything else, including null, empty or "ball", gives Ball.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RadialBearingRollingElements
    {
        public const string ParameterKey = "rolling_element_type";
        public const string Ball = "ball";
        public const string Roller = "roller";
        public const string Needle = "needle";

        public static RadialBearingRollingElement Parse(string value)
        {
            string normalized = (value ?? "").Trim().ToLowerInvariant();
            return normalized == Roller || normalized == Needle
                ? RadialBearingRollingElement.Roller
                : RadialBearingRollingElement.Ball;
        }
    }
}
