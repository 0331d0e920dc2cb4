// Stand-in for Newtonsoft.Json.Schema, which the registry does not serve (AGPL or paid): only the
// members that Core calls, each handing the work on to the NJsonSchema package.
using Newtonsoft.Json.Linq;
using Model = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema
{
    public class JSchema
    {
        internal readonly Model Schema;

        internal JSchema(Model schema) => Schema = schema;

        public static JSchema Parse(string json) => new(Model.FromJsonAsync(json).GetAwaiter().GetResult());

        public override string ToString() => Schema.ToJson();
    }

    public static class SchemaExtensions
    {
        public static bool IsValid(this JToken source, JSchema schema, out IList<string> errorMessages)
        {
            errorMessages = schema.Schema.Validate(source).Select(e => e.ToString()).ToList();
            return errorMessages.Count == 0;
        }
    }
}

namespace Newtonsoft.Json.Schema.Generation
{
    public class JSchemaGenerator
    {
        public JSchema Generate(Type type) => new(Model.FromType(type));
    }
}
