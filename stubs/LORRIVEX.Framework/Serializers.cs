// Stand-in for the maker's serializers: commands as JSON, on the Newtonsoft.Json package.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace LORRIVEX.Framework.CommunicationInterfaces.Services.Serializers
{
    public interface IInterfaceSerializer
    {
        Encoding Encoding { get; set; }
        bool CompressDuringSerialize { get; set; }

        byte[] Serialize(IInterfaceCommand command);

        IInterfaceCommand Deserialize(byte[] data);
    }

    /// <summary>
    /// The JSON names the command's type among the given types and holds its public properties.
    /// Compressed payloads are gzip'd, then base64'd, so that they hold no frame byte.
    /// </summary>
    public class JSONSerializer : IInterfaceSerializer
    {
        private readonly Dictionary<string, Type> _commandTypes;

        public JSONSerializer(List<Type> commandTypes)
        {
            _commandTypes = commandTypes.ToDictionary(x => x.FullName);
            Encoding = Encoding.UTF8;
        }

        public Encoding Encoding { get; set; }

        public bool CompressDuringSerialize { get; set; }

        public byte[] Serialize(IInterfaceCommand command)
        {
            var json = new JObject(
                new JProperty("Command", command.GetType().FullName),
                new JProperty("Data", JObject.FromObject(command)));
            var data = Encoding.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            if (!CompressDuringSerialize)
            {
                return data;
            }

            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(compressed.ToArray()));
        }

        /// <summary>
        /// Gives null for a command type that is not among the given ones.
        /// </summary>
        public IInterfaceCommand Deserialize(byte[] data)
        {
            if (CompressDuringSerialize)
            {
                var decompressed = new MemoryStream();
                using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(Encoding.ASCII.GetString(data))), CompressionMode.Decompress))
                {
                    gzip.CopyTo(decompressed);
                }
                data = decompressed.ToArray();
            }

            var json = JObject.Parse(Encoding.GetString(data));
            Type commandType;
            if (!_commandTypes.TryGetValue((string)json["Command"], out commandType))
            {
                return null;
            }

            return (IInterfaceCommand)json["Data"].ToObject(commandType);
        }
    }
}
