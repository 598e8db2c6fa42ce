using System;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// A packaging failure whose message is meant for the user, code included.
    /// </summary>
    internal sealed class ProjectPackageException : Exception
    {
        public ProjectPackageException(string message)
            : base(message)
        {
        }

        public ProjectPackageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
