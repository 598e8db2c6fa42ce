/*
 * Builds set screw and parallel pin geometry from string parameters and checks dimensions,
 * rejected inputs and the parsing of catalogue data. Millimetre inputs come back in metres, and
 * each rejection is identified by the code its message starts with. The second class runs JSON
 * text through the product and material parsers and feeds the results into geometry and web search
 * items.
 */
using System;
using ralroto.Models.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class StandardPartGeometryTests
    {
        /// <summary>
        /// Copies name and value pairs into the parameters; a later pair with the same name wins.
        /// </summary>
        private static StandardProductParameters Parameters(params string[] pairs)
        {
            var parameters = new StandardProductParameters { Unit = "mm" };
            for (int index = 0; index < pairs.Length; index += 2)
                parameters.Values[pairs[index]] = pairs[index + 1];
            return parameters;
        }

        /// <summary>
        /// Sets up an M8 set screw with a 1.25 pitch, 20 mm long, with a 4 mm socket 3.6 mm deep;
        /// extra pairs override these values.
        /// </summary>
        private static StandardProductParameters SetScrew(string pointType, params string[] pairs)
        {
            StandardProductParameters parameters = Parameters("point_type", pointType, "thread_diameter", "8", "thread_pitch", "1.25",
                "screw_length", "20", "socket_size", "4", "socket_depth", "3.6");
            for (int index = 0; index < pairs.Length; index += 2)
                parameters.Values[pairs[index]] = pairs[index + 1];
            return parameters;
        }

        [Fact]
        public void SetScrewPointsFollowTheirAngles()
        {
            SetScrewPointType type;
            // Surrounding spaces and capital letters are accepted, and the parsed type is reused
            // below.
            Assert.True(SetScrewModelGenerator.TryParsePointType(" Cone ", out type));
            var cone = (ConePointSetScrewGeometry)SetScrewModelGenerator.CreateGeometry(type,
                SetScrew("cone", "point_angle", "90", "point_diameter", "2"));
            var dog = (DogPointSetScrewGeometry)SetScrewModelGenerator.CreateGeometry(SetScrewPointType.Dog,
                SetScrew("dog", "point_diameter", "5.5", "point_length", "2"));

            // (4 - 1) / tan 45° = 3 mm before the tip, in metres.
            Assert.Equal(0.017, cone.PointStartX, 9);
            // The 2 mm point diameter leaves a flat at the cone tip.
            Assert.True(cone.HasPointFlat);
            // The dog starts 2 mm, its point_length, before the 20 mm end, which gives 0.018 m.
            Assert.Equal(0.018, dog.DogStartX, 9);
            Assert.Equal(0.018 - 0.00125, dog.PointStartX, 9);
            // The socket-end chamfer runs from the thread root (8 - 1.226869 * 1.25) out to the crest.
            Assert.Equal((0.008 - 0.00646641375) / 2, cone.SocketChamferLength, 9);
            // An unknown point type returns false.
            Assert.False(SetScrewModelGenerator.TryParsePointType("oval", out type));
        }

        /// <summary>
        /// Each row sets one key after the defaults point_diameter 4 and point_angle 90, so its
        /// value wins, and it names the code the error must start with.
        /// </summary>
        [Theory]
        [InlineData("cone", "point_angle", "", "[CPSSGEOM-007]")]
        [InlineData("flat", "point_diameter", "7", "[SSGEOM-013]")]
        [InlineData("cup", "socket_size", "6", "[SSGEOM-010]")]
        [InlineData("flat", "socket_depth", "19", "[SSGEOM-011]")]
        public void SetScrewDimensionsThatCannotBeBuiltAreRejected(string pointType, string key, string value, string code)
        {
            StandardProductParameters parameters = SetScrew(pointType, "point_diameter", "4", "point_angle", "90", key, value);
            SetScrewPointType type;
            SetScrewModelGenerator.TryParsePointType(pointType, out type);

            ArgumentException error = Assert.Throws<ArgumentException>(() => SetScrewModelGenerator.CreateGeometry(type, parameters));

            Assert.StartsWith(code, error.Message);
        }

        [Fact]
        public void ParallelPinEndsShortenTheCylinder()
        {
            // A 10 mm pin, 40 mm long, with a 1 mm chamfer at 45 degrees.
            ParallelPinGeometry chamfered = ParallelPinGeometry.Create(Parameters("pin_diameter", "10", "pin_length", "40",
                "point_chamfer", "1", "point_chamfer_angle", "45"));
            ParallelPinGeometry crowned = ParallelPinGeometry.Create(Parameters("pin_diameter", "6", "pin_length", "30", "end_radius", "5"));

            // The face radius is 5 mm minus the 1 mm chamfer, which is 4 mm or 0.004 m.
            Assert.Equal(0.004, chamfered.GetFaceRadius(true), 9);
            // The cylinder starts 1 mm in and ends 1 mm short of 40 mm.
            Assert.Equal(0.001, chamfered.CylinderStartX, 9);
            Assert.Equal(0.039, chamfered.CylinderEndX, 9);
            // A crown of r = 5 over a 3 mm face radius rises 5 - 4 = 1 mm.
            Assert.Equal(0.001, crowned.GetCrownHeight(false), 9);
            // The 1 mm crown shortens the 30 mm cylinder to 0.029 m.
            Assert.Equal(0.029, crowned.CylinderEndX, 9);
            // An end radius of 2 mm, below the 3 mm face radius, is rejected, and so is a 90
            // degree chamfer angle.
            Assert.Throws<ArgumentException>(() => ParallelPinGeometry.Create(Parameters("pin_diameter", "6", "pin_length", "30", "end_radius", "2")));
            Assert.Throws<ArgumentException>(() => ParallelPinGeometry.Create(Parameters("pin_diameter", "6", "pin_length", "30", "point_chamfer_angle", "90")));
        }

        [Fact]
        public void ADecimalCommaIsRefusedRatherThanReadAsAThousandsSeparator()
        {
            // "30,5" would otherwise be read as 305 mm, a pin ten times too long that still passes every check.
            Assert.StartsWith("[PARPINGEOM-003]", Assert.Throws<ArgumentException>(
                () => ParallelPinGeometry.Create(Parameters("pin_diameter", "6", "pin_length", "30,5"))).Message);
            // A comma in end_radius is refused with its own code.
            Assert.StartsWith("[PARPINGEOM-004]", Assert.Throws<ArgumentException>(
                () => ParallelPinGeometry.Create(Parameters("pin_diameter", "6", "pin_length", "30", "end_radius", "6,5"))).Message);
        }
    }

    /// <summary>
    /// Runs JSON text through the product and material parsers and uses the results for geometry
    /// and search.
    /// </summary>
    public sealed class StandardProductCatalogTests
    {
        /// <summary>
        /// JavaScriptSerializer turns the text into nested objects, and JsonObjectReader.ToObject
        /// gives the top-level dictionary that the parsers take.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, object> Json(string text)
        {
            return ralroto.Services.Chat.JsonObjectReader.ToObject(new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(text));
        }

        [Fact]
        public void CatalogueProductParametersBuildASetScrew()
        {
            StandardProductItem product = new ralroto.Services.StandardProducts.StandardProductApiParser().ParseProduct(Json(
                "{\"product\":{\"id\":7,\"parameters\":{\"unit\":\"mm\",\"point_type\":\"flat\",\"thread_diameter\":6,\"thread_pitch\":1," +
                "\"screw_length\":12,\"socket_size\":3,\"socket_depth\":2.5,\"point_diameter\":4}}}"));

            SetScrewPointType type;
            // The point type comes back from the parsed parameters as text.
            Assert.True(SetScrewModelGenerator.TryParsePointType(product.Parameters.GetValue("point_type"), out type));
            var flat = (FlatPointSetScrewGeometry)SetScrewModelGenerator.CreateGeometry(type, product.Parameters);

            // The 12 mm screw_length, given as a JSON number, reads as 0.012 m.
            Assert.Equal(0.012, flat.ScrewLength, 9);
            Assert.Equal(0.011, flat.PointStartX, 9);
        }

        [Fact]
        public void WebMaterialsAreSearchedByStandardAndPurpose()
        {
            // Two materials: C45 with one standard, a purpose and a density, and another with an
            // empty standards list.
            ralroto.Models.Materials.SolidWorksMaterialCatalog catalog = new ralroto.Services.Materials.SolidWorksMaterialApiParser().ParseCatalog(Json(
                "{\"materials\":[" +
                "{\"id\":1,\"code\":\"c45\",\"designation\":\"C45\",\"standards\":[\"EN 10083-2\"],\"purposes\":[{\"code\":\"shafts\",\"name\":\"Shafts\"}]," +
                "\"group\":{\"name\":\"Carbon steels\"},\"properties\":{\"mass_density\":{\"value\":7850,\"unit\":\"kg/m3\"}}}," +
                "{\"id\":2,\"code\":\"x\",\"designation\":\"No standard\",\"standards\":[]}]," +
                "\"purposes\":[{\"code\":\"shafts\",\"name\":\"Shafts\"}],\"pagination\":{\"current_page\":1,\"last_page\":1}}"));
            // The library path is one that these tests never write.
            var search = new ralroto.Services.Materials.MaterialSearchService(new ralroto.Services.Materials.MaterialLibraryService(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ralroto-none.sldmat")));

            var items = search.GetWebItems(catalog, "web");

            // Only C45 becomes an item; the material with no standard is left out.
            var item = Assert.Single(items);
            Assert.Equal("C45 EN 10083-2", item.Material.Name);
            // "10083" occurs in the standard and "carbon" in the group name.
            Assert.Single(search.Search(items, "10083 carbon"));
            Assert.Equal("Shafts", Assert.Single(search.GetPurposes(items)).DisplayName);
            // Purpose matching ignores surrounding spaces and case, and a purpose the material
            // lacks does not match.
            Assert.True(search.IsPurposeMatching(item, " SHAFTS "));
            Assert.False(search.IsPurposeMatching(item, "springs"));
        }
    }
}
