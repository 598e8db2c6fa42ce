/*
 * Builds socket screw geometry from M8 parameters for several head forms, then checks lengths,
 * closed outlines and a rejected socket size. Values are given in millimetres and come back in
 * metres.
 */
using System;
using ralroto.Models.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class SocketScrewGeometryTests
    {
        /// <summary>
        /// Starts from a full M8 set; each name and value pair then overrides or adds a parameter.
        /// </summary>
        private static StandardProductParameters M8(params string[] pairs)
        {
            var parameters = new StandardProductParameters { Unit = "mm" };
            string[] values = { "thread_diameter", "8", "thread_pitch", "1.25", "screw_length", "20", "thread_length", "16",
                "head_diameter", "13", "head_height", "8", "socket_size", "6", "socket_depth", "4", "shoulder_diameter", "10" };
            for (int index = 0; index < values.Length; index += 2)
                parameters.Values[values[index]] = values[index + 1];
            for (int index = 0; index < pairs.Length; index += 2)
                parameters.Values[pairs[index]] = pairs[index + 1];
            return parameters;
        }

        [Fact]
        public void ScrewLengthIsMeasuredAsEachHeadFormDefinesIt()
        {
            SocketScrewGeometry cap = SocketScrewGeometry.Create(M8(), SocketScrewHead.Cylindrical);
            SocketScrewGeometry countersunk = SocketScrewGeometry.Create(M8("head_diameter", "16", "head_height", "4.4"), SocketScrewHead.Countersunk);
            SocketScrewGeometry shoulder = SocketScrewGeometry.Create(M8("head_diameter", "16", "thread_length", "13"), SocketScrewHead.Shoulder);

            // The cap screw's total adds the 8 mm head to the 20 mm screw length, giving 0.028 m.
            Assert.Equal(0.028, cap.TotalLength, 9);
            // The countersunk total equals the 20 mm screw length, with the head included.
            Assert.Equal(0.020, countersunk.TotalLength, 9);
            Assert.Equal(0.0156, countersunk.CosmeticThreadLength, 9);
            // 0.041 m is 20 + 8 + 13 mm, the screw, head and thread lengths together.
            Assert.Equal(0.041, shoulder.TotalLength, 9);
            // Each outline closes: every piece starts where the one before it ends, the last back at the origin.
            foreach (SocketScrewHead head in new[] { SocketScrewHead.Button, SocketScrewHead.Shoulder })
            {
                var outline = SocketScrewGeometry.Create(M8("head_diameter", "16", "head_height", "4.4", "thread_length", "13"), head).GetOutline();
                for (int index = 0; index < outline.Count; index++)
                {
                    // The modulo pairs the last piece with the first.
                    var next = outline[(index + 1) % outline.Count];
                    Assert.Equal(next.StartX, outline[index].EndX, 9);
                    Assert.Equal(next.StartY, outline[index].EndY, 9);
                }
            }
            // A 12 mm socket in the M8 set's 13 mm head is rejected with a coded message.
            Assert.StartsWith("[SOCKETGEOM-015]", Assert.Throws<ArgumentException>(
                () => SocketScrewGeometry.Create(M8("socket_size", "12"), SocketScrewHead.Cylindrical)).Message);
        }
    }
}
