/*
 * Immutable description of one thread size: its standard, designation, major diameter, pitch and
 * profile.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadSize
    {
        public ThreadSize(
            ThreadStandardKind standard,
            string designation,
            double majorDiameter,
            double pitch,
            ThreadProfileKind profile)
        {
            Standard = standard;
            Designation = designation;
            MajorDiameter = majorDiameter;
            Pitch = pitch;
            Profile = profile;
        }

        public ThreadStandardKind Standard { get; }

        public string Designation { get; }

        public double MajorDiameter { get; }

        public double Pitch { get; }

        public ThreadProfileKind Profile { get; }

        public ThreadSize CreateWithPitch(double pitch)
        {
            // When the designation already matches the requested pitch, the same instance is
            // returned. Otherwise the copy differs only in its pitch and in the designation
            // rebuilt for that pitch.
            if (ThreadDesignation.IsMatching(this, Profile, pitch))
            {
                return this;
            }
            return new ThreadSize(
                Standard,
                ThreadDesignation.CreateWithPitch(this, pitch),
                MajorDiameter,
                pitch,
                Profile);
        }
    }
}
