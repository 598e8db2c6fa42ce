namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // Describes what the workflow did with the current SolidWorks document.
    internal enum StandardProductBuildTarget
    {
        /// <summary>
        /// Unknown is value 0, so an uninitialized field reads as Unknown rather than as a real
        /// target.
        /// </summary>
        Unknown,
        NewPart,
        SelectedPlane,
        /// <summary>The model was built into a part that was already open.</summary>
        ExistingPart,
        /// <summary>The profile options name no target yet (the same value as Unknown).</summary>
        Undefined = Unknown
    }

    // Keeps unsupported families non-fatal while reporting real runtime failures.
    internal enum StandardProductModelGenerationStatus
    {
        /// <summary>
        /// Created is value 0, so default(StandardProductModelGenerationStatus) reads as success.
        /// Set the status explicitly.
        /// </summary>
        Created,
        UnsupportedGroup,
        SolidWorksNotRunning,
        Failed
    }
}
