using System.Collections.Generic;
using ProxmoxVE;
using Xunit;

namespace SmartDeployment.Tests.ProxmoxSDK
{
    /// <summary>
    /// How a reply ({"data": ...}, as the HTTP client parses it) is read, and how indexed parameters are named.
    /// </summary>
    public class ProxmoxReplyTests
    {
        private static ApiResponseContent Reply(object data)
        {
            return new ApiResponseContent(new Dictionary<string, object> { { "data", data } });
        }

        [Fact]
        public void Object_is_one_item_and_array_its_items()
        {
            var status = Reply(new Dictionary<string, object> { { "status", "stopped" }, { "exitstatus", "OK" } });
            var nodes = Reply(new List<object>
            {
                new Dictionary<string, object> { { "node", "pve1" } },
                new Dictionary<string, object> { { "node", "pve2" } }
            });

            Assert.Equal("OK", Assert.Single(status.data).GetString("exitstatus"));
            Assert.Equal(new[] { "pve1", "pve2" }, nodes.data.ConvertAll(n => n.GetString("node")));
        }

        [Fact]
        public void Scalar_such_as_a_task_UPID_is_one_item_under_Value()
        {
            var reply = Reply("UPID:pve1:0000A1B2:0012C3D4:66AABBCC:qmstart:101:root@pam:");

            Assert.Equal("UPID:pve1:0000A1B2:0012C3D4:66AABBCC:qmstart:101:root@pam:", Assert.Single(reply.data).GetString("Value"));
        }

        [Fact]
        public void No_data_is_an_empty_list()
        {
            Assert.Empty(Reply(null).data);
            Assert.Empty(new ApiResponseContent(null).data);
        }

        [Theory]
        [InlineData(1L, true)]
        [InlineData(0L, false)]
        [InlineData("1", true)]
        [InlineData("0", false)]
        [InlineData(true, true)]
        [InlineData(null, false)]
        public void Flags_are_read_from_1_and_0(object value, bool expected)
        {
            var item = new DynamicDictionary { { "active", value } };

            Assert.Equal(expected, item.GetBoolean("active"));
            Assert.False(item.GetBoolean("missing"));
        }

        [Fact]
        public void Fields_read_as_text_and_nested_items()
        {
            var item = new DynamicDictionary
            {
                { "size", 1000204886016L },
                { "cpuinfo", new Dictionary<string, object> { { "sockets", 2L } } }
            };

            Assert.Equal("1000204886016", item.GetString("size"));
            Assert.Null(item.GetString("used"));
            Assert.False(item.HasProperty("used"));
            Assert.Equal("2", item.GetDictionary("cpuinfo").GetString("sockets"));
            Assert.Null(item.GetDictionary("size"));
        }

        [Fact]
        public void Indexed_parameters_are_named_key_and_index()
        {
            var parameters = new Dictionary<string, object>();

            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "ide", new Dictionary<int, string> { { 0, "none,media=cdrom" }, { 2, "local:iso/a.iso" } });
            ProxmoxHttpClientBase.AddParametersWithIndexes(parameters, "net", null);

            Assert.Equal(new[] { "ide0", "ide2" }, parameters.Keys);
            Assert.Equal("local:iso/a.iso", parameters["ide2"]);
        }
    }
}
