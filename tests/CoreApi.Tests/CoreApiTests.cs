using System.Collections.Generic;
using System.Xml.Linq;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Converters;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Models.DAL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreApi.Tests
{
    public class StringExtensionTests
    {
        [Fact]
        public void TextAroundMarkers()
        {
            const string path = @"C:\engines\v1\AgiliProve.dll";
            Assert.Equal(@"C:\engines\v1", path.GetTextBeforeLast("\\"));
            Assert.Equal("C:", path.GetTextBefore("\\"));
            Assert.Equal("AgiliProve.dll", path.GetTextAfterLast("\\"));
            Assert.Equal("engines", path.GetTextBetween("\\", "\\"));
            // a missing marker gives an empty string, not the input
            Assert.Equal("", path.GetTextBefore("#"));
            Assert.Equal("", path.GetTextAfter("#"));
            Assert.Equal("", "a#".GetTextAfter("#"));
        }

        [Fact]
        public void DataSizeScalesBy1024()
        {
            Assert.Equal("999 bytes", 999L.DataSizeString());
            Assert.Equal("1.00 KB", 1023L.DataSizeString());
            Assert.Equal("2,048 bytes", 2048L.DataSizeString("bytes"));
        }

        [Fact]
        public void MissingAttributeIsEmpty()
        {
            var el = XElement.Parse("<rule name=\"r1\" />");
            Assert.Equal("r1", el.GetAttributeString("name"));
            Assert.Equal("", el.GetAttributeString("impl"));
        }
    }

    public interface IShape { string Name { get; set; } }

    public class Shape : IShape { public string Name { get; set; } }

    public class Holder
    {
        [JsonConverter(typeof(ConcreteListTypeConverter<IShape, Shape>))]
        public List<IShape> Shapes { get; set; }

        [JsonConverter(typeof(InterfaceConverter<IShape, Shape>))]
        public IShape Main { get; set; }
    }

    public class ConverterTests
    {
        [Fact]
        public void InterfacesDeserializeToTheirConcreteTypes()
        {
            var holder = JsonConvert.DeserializeObject<Holder>("{\"Shapes\":[{\"Name\":\"a\"},{\"Name\":\"b\"}],\"Main\":{\"Name\":\"m\"}}");
            Assert.Equal(new[] { "a", "b" }, holder.Shapes.ConvertAll(s => s.Name));
            Assert.IsType<Shape>(holder.Main);
            Assert.Equal("m", holder.Main.Name);
        }

        [Fact]
        public void ANullListStaysNull()
        {
            var holder = JsonConvert.DeserializeObject<Holder>("{\"Shapes\":null,\"Main\":{\"Name\":\"m\"}}");
            Assert.Null(holder.Shapes);
            Assert.Equal("m", holder.Main.Name);
        }

        [Fact]
        public void AnExecutionBatchReadsBackWhatWasWritten()
        {
            var batch = new ProcExecutionBatch { TotalRecords = 3 };
            batch.Records.Add(new ProcExecution { ID = "7", Status = "Done" });

            var read = JsonConvert.DeserializeObject<ProcExecutionBatch>(JsonConvert.SerializeObject(batch));

            Assert.Equal(3, read.TotalRecords);
            Assert.Equal("Done", Assert.Single(read.Records).Status);
        }
    }
}
