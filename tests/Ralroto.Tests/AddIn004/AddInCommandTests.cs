extern alias addin;

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using addin::Ralroto.SolidWorksAddIn;
using addin::Ralroto.SolidWorksAddIn.ProjectPackaging;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Xunit;

namespace Ralroto.Tests.AddIn004
{
    /// <summary>
    /// Commands run from their callbacks on documents the stand-in application opens from a folder.
    /// Under Mono the connect stops before it makes any command (README), so each test makes its
    /// command the way ConnectToSW does.
    /// </summary>
    public sealed class AddInCommandTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder; the "N"
        /// format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-commands-" + Guid.NewGuid().ToString("N"));
        private readonly StandInSldWorks application = new StandInSldWorks();
        private readonly RalrotoSolidWorksAddIn addIn = new RalrotoSolidWorksAddIn();

        public AddInCommandTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the zip the packing test writes into the same
            // folder.
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("ModelsOnly", "machine.SLDASM plate.SLDPRT")]
        [InlineData("IncludeDrawings", "machine.SLDASM plate.SLDPRT plate.SLDDRW")]
        [InlineData("IncludeMatchingFiles", "machine.SLDASM plate.SLDPRT plate.SLDDRW plate.pdf")]
        [InlineData("EntireFolder", "machine.SLDASM plate.SLDPRT plate.SLDDRW plate.pdf notes.txt other.SLDDRW")]
        public void PackToZipPacksTheChosenModeOnlyWhenTheUserSaysYes(string mode, string entries)
        {
            // A stand-in document file lists the files it references.
            Write("machine.SLDASM", "plate.SLDPRT");
            Write("plate.SLDPRT", "");
            Write("plate.SLDDRW", "plate.SLDPRT");
            // other.SLDDRW references nothing, and plate.pdf and notes.txt are no document's
            // references, so the expected entries show which of these each mode picks up (only
            // EntireFolder takes other.SLDDRW and notes.txt).
            Write("other.SLDDRW", "");
            Write("plate.pdf", "");
            Write("notes.txt", "");
            Open("machine.SLDASM");
            SetCommand("_projectPackageCommand", new ProjectPackageCommand(application));
            string archive = Path.Combine(folder, "machine.zip");

            // The callback picks the radio button named after the mode; Single throws unless
            // exactly one control has that name.
            using (AddInStartTests.AnswerDialogs(form =>
            {
                ((RadioButton)form.Controls.Find(mode + "RadioButton", true).Single()).Checked = true;
                form.DialogResult = DialogResult.OK;
            }))
            {
                // No Yes has been pressed for this first call, so it only asks and writes no
                // archive.
                addIn.PackToZip();
                Assert.StartsWith("Pack ", application.Messages.Last());
                Assert.False(File.Exists(archive));

                // Pressing Yes before the second call lets the same call go on and write
                // machine.zip.
                application.PressButton((int)swMessageBoxResult_e.swMbHitYes);
                addIn.PackToZip();
            }

            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                // Both sides are sorted so entry order does not matter, and FullName without
                // folders means every file sits at the archive root.
                Assert.Equal(entries.Split(' ').OrderBy(name => name), zip.Entries.Select(entry => entry.FullName).OrderBy(name => name));
            }
        }

        [Fact]
        public void OriginMatesSkipThePlaneWhoseAxisIsAlreadyMated()
        {
            Write("machine.SLDASM", "plate.SLDPRT");
            Write("plate.SLDPRT", "");
            ModelDoc2 assembly = Open("machine.SLDASM");
            // Single fails unless the assembly holds exactly the one plate component.
            var component = (Component2)((object[])((AssemblyDoc)assembly).GetComponents(false)).Single();
            var front = (Feature)component.GetCorrespondingEntity(((ModelDoc2)component.GetModelDoc2()).FirstFeature());
            // The part's first feature, taken in the assembly's context, and the assembly's first
            // feature are mated with mate type 0, so one plane pair already has a mate.
            front.Select2(false, 1);
            ((Feature)assembly.FirstFeature()).Select2(true, 1);
            Assert.NotNull(((AssemblyDoc)assembly).AddMate5(0, 2, false, 0, 0, 0, 0, 0, 0, 0, 0, false, false, 0, out int error));

            // The command reads the selection, so the component is selected alone before it runs.
            component.Select4(false, null, false);
            SetCommand("_originPlaneMateCommand", new OriginPlaneMateCommand(application));
            addIn.CreateOriginMates();

            Assert.Equal("Mates added: 2.", application.Messages.Last());
            // One mate made above plus the two the command reports gives 3.
            Assert.Equal(3, ((object[])component.GetMates()).Length);
        }

        private ModelDoc2 Open(string name)
        {
            int errors = 0, warnings = 0;
            return application.OpenDoc6(Path.Combine(folder, name), 0, 0, "", ref errors, ref warnings);
        }

        private void SetCommand(string field, object command)
        {
            // GetField gives null if the field is renamed, and SetValue then throws, so the name
            // must match the add-in's field.
            typeof(RalrotoSolidWorksAddIn).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(addIn, command);
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(folder, name), text);
        }
    }
}
