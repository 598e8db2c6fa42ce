using System.Windows.Media;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal static class SurfaceFinishImageService
    {
        private const string ResourcePrefix = "Ralroto.SolidWorksAddIn.SurfaceFinish.";

        /// <summary>
        /// Example: key "Ra16" gives "Ralroto.SolidWorksAddIn.SurfaceFinish.Ra16.png". A missing
        /// picture is logged and the row shows without one.
        /// </summary>
        public static ImageSource GetPicture(SurfaceFinishGrade grade)
        {
            string resourceName = ResourcePrefix + grade.Key + ".png";
            ImageSource picture = AddInPictureLoader.Load(resourceName);
            if (picture == null)
            {
                AddInDiagnosticsLog.WriteWarning("SFIMAGE-001", "The picture " + resourceName + " is not embedded in the add-in.");
            }

            return picture;
        }
    }
}
