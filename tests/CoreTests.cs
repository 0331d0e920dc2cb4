/*
 * Unit tests pin the general helpers: GZip, encryption and hashing, the serializer's decryption
 * and tamper check, MD5 forms, random strings, embedded resources, JSON and schema validation,
 * CSV-to-JSON grouping, Json.NET converters, string extensions, directories, attribute lookup,
 * named locks, linked cancellation and SBO table and column names. The small classes at the top
 * are inputs whose attributes drive these helpers.
 */
using System.ComponentModel;
using System.Text;
using Core;
using Core.Converters;
using Core.Enums;
using Core.Extensions;
using Core.Resources;
using Core.SBO.Attributes;
using Core.SBO.DataAnnotations.Schema;
using Core.Security;
using Core.Security.Attributes;
using Core.Serialize;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NJsonConvert = Newtonsoft.Json.JsonConvert;

namespace Tests;

/// <summary>
/// Only properties with a Security attribute feed ComputeHash, so Ignored is left out; Server's
/// Description supplies the JSON name "Server Name" used in the serializer test.
/// </summary>
public class Secret
{
    [Security(true)] public string Password { get; set; }
    [Security, Description("Server Name")] public string Server { get; set; }
    public string Ignored { get; set; }
}

public class Person
{
    public string Name { get; set; }
    public int Age { get; set; }
}

public interface IShape { string Name { get; } }
public class Square : IShape { public string Name { get; set; } }

public class Holder
{
    /// <summary>
    /// SingleOrArrayConverter reads either a lone string or an array, and writes a one-item list
    /// back as a lone string.
    /// </summary>
    [JsonConverter(typeof(SingleOrArrayConverter<string>))] public List<string> Items { get; set; }
    [JsonConverter(typeof(StringToIntConverter))] public int Number { get; set; }
}

[Description("type")]
public class Described
{
    [Description("prop")] public string Value { get; set; }
    public string Plain { get; set; }
}

public class CoreTests
{
    [Fact]
    public async Task GZipRoundTrip()
    {
        var data = Encoding.UTF8.GetBytes(new string('a', 1000));
        var packed = await Compress.GZip(data, false);
        Assert.True(packed.Length < data.Length);
        Assert.Equal(data, await Compress.GZip(packed, true));
    }

    [Fact]
    public void EncryptionRoundTripAndHash()
    {
        var enc = new Encryption("key");
        var cipher = enc.EncryptString("hello");
        // Encrypting the same text twice gives different ciphertexts, yet both decrypt with the
        // same key; a different key fails.
        Assert.NotEqual(cipher, enc.EncryptString("hello"));
        Assert.Equal("hello", enc.DecryptString(cipher));
        Assert.ThrowsAny<Exception>(() => new Encryption("other").DecryptString(cipher));

        var hash = enc.ComputeHash(new Secret { Password = "a", Server = "b", Ignored = "x" });
        Assert.Equal(hash, enc.ComputeHash(new Secret { Password = "a", Server = "b", Ignored = "y" }));
        // Password "a" with Server "b" and Password "ab" with an empty Server concatenate to the
        // same text, yet their hashes differ, so the fields are kept apart in the hash.
        Assert.NotEqual(hash, enc.ComputeHash(new Secret { Password = "ab", Server = "" }));
    }

    [Fact]
    public void SerializerDecryptsChecksAndRefusesTamperedData()
    {
        var s = new Serializer("key");
        var json = new JObject
        {
            ["Password"] = s.Encryption.EncryptString("p@ss"),
            ["Server Name"] = "db1",
            ["ValidationHash"] = s.Encryption.ComputeHash(new Secret { Password = "p@ss", Server = "db1" }),
        };
        var back = s.Deserialize<Secret>(json.ToString());
        Assert.Equal("p@ss", back.Password);
        Assert.Equal("db1", back.Server);

        json["Server Name"] = "db2";
        // Changing one value after the hash was made makes Deserialize throw
        // InvalidOperationException rather than return the altered data.
        Assert.Throws<InvalidOperationException>(() => s.Deserialize<Secret>(json.ToString()));
    }

    [Fact]
    public void Md5Forms()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hash.Md5("abc"));
        // An empty string gives an empty string, not the digest of zero bytes.
        Assert.Equal(string.Empty, Hash.Md5(string.Empty));
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "abc");
        // A string naming an existing file is hashed by the file's content, so the path gives the
        // same digest as the text written to it.
        Assert.Equal(Hash.Md5("abc"), Hash.Md5(file));
        Assert.Equal(Hash.Md5("abc"), Hash.Md5(new FileInfo(file)));
        File.WriteAllBytes(file, [0xff, 0xfe, 0x80]);
        // Bytes that aren't valid UTF-8 give the same digest through FileInfo and through the
        // path.
        Assert.Equal(("45a6eeda47eb0845d0095f2f0576e2f7", "45a6eeda47eb0845d0095f2f0576e2f7"), (Hash.Md5(new FileInfo(file)), Hash.Md5(file)));
        // Several strings are joined with Environment.NewLine before hashing; mixed values hash
        // like the text 1|"x", with numbers bare, strings quoted and a bar between them.
        Assert.Equal(Hash.Md5("a" + Environment.NewLine + "b"), Hash.Md5("a", "b"));
        Assert.Equal(Hash.Md5("1|\"x\""), Hash.Md5(1, "x"));
    }

    [Fact]
    public void RandomHasTheAskedLength()
    {
        var value = Hash.Random(200);
        Assert.Equal(200, value.Length);
        // Only letters and digits appear, and two calls of length 200 differ.
        Assert.All(value, c => Assert.True(char.IsLetterOrDigit(c)));
        Assert.NotEqual(value, Hash.Random(200));
        Assert.Equal(10, Hash.Random(10).Length);
    }

    [Fact]
    public void ResourceStringReadsTheCallersResource()
    {
        // The text is an embedded resource of the test assembly; a name with no such resource ends
        // in NullReferenceException.
        Assert.Equal("hello from the tests\n", Resource.GetResourceString("hello.txt"));
        Assert.Throws<NullReferenceException>(() => Resource.GetResourceString("missing.txt"));
    }

    [Fact]
    public void JsonToFromSchemaAndValidation()
    {
        Assert.Equal("{\"Name\":null,\"Age\":3}", Json.To(new Person { Age = 3 }));
        // Null properties are written unless ignoreNull is set; From on a stream expects Base64
        // text of the JSON, as the next lines build.
        Assert.Equal("{\"Age\":3}", Json.To(new Person { Age = 3 }, ignoreNull: true));
        Assert.Equal(5, Json.From<Person>("{\"Age\":5}")!.Age);
        var stream = new MemoryStream(Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Name\":\"Ann\"}"))));
        Assert.Equal("Ann", Json.From<Person>(stream)!.Name);

        var schema = Json.CreateSchema<Person>();
        Assert.True(Json.IsValid("{\"Name\":\"Ann\",\"Age\":3}", schema, out var none));
        Assert.Empty(none);
        // An Age given as text fails the generated schema and fills the error list.
        Assert.False(Json.IsValid("{\"Name\":\"Ann\",\"Age\":\"three\"}", schema, out var errors));
        Assert.NotEmpty(errors);
    }

    [Fact]
    public void CsvToJsonGroupsAndTypesByMapAndSchema()
    {
        // Ann's two rows share id 1 and merge into one object; Bob's empty age ends up as a JSON
        // null.
        var csv = "id,name,city,age,item,qty,tag\n1,Ann,Rome,30,A,2,x\n1,Ann,Rome,30,B,3,y\n2,Bob,Oslo,,C,1,z\n";
        // KEY names the grouping column, written out as Key; a dotted path nests objects, []
        // builds an array with one object per source row, and [LIST] collects bare values.
        var map = new Dictionary<string, string>
        {
            ["KEY"] = "id", ["Name"] = "name", ["Address.City"] = "city", ["Age"] = "age",
            ["Lines.[].Item"] = "item", ["Lines.[].Qty"] = "qty", ["Tags[LIST]"] = "tag",
        };
        var schema = JObject.Parse("""
            {"properties":{"Age":{"type":"integer"},"Address":{"properties":{"City":{"type":"string"}}},
             "Lines":{"type":"array","items":{"properties":{"Qty":{"type":"integer"}}}}}}
            """);
        var result = JArray.Parse(Csv.ToJson(csv, map, schema));
        // The text goes through a temporary file, which is gone afterwards.
        Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"), f => File.ReadAllText(f) == csv);

        Assert.Equal(2, result.Count);
        var ann = result[0];
        Assert.Equal("1", ann["Key"]);
        // The schema types Age as integer, so 30 arrives as a number, while Key keeps the text
        // "1".
        Assert.Equal(JTokenType.Integer, ann["Age"]!.Type);
        Assert.Equal(30, (int)ann["Age"]!);
        Assert.Equal("Rome", ann["Address"]!["City"]);
        Assert.Equal(new[] { "A", "B" }, ann["Lines"]!.Select(l => (string)l["Item"]!));
        Assert.Equal(new[] { 2, 3 }, ann["Lines"]!.Select(l => (int)l["Qty"]!));
        Assert.Equal(new[] { "x", "y" }, ann["Tags"]!.Select(t => (string)t!));
        Assert.Equal(JTokenType.Null, result[1]["Age"]!.Type);
    }

    [Fact]
    public void Converters()
    {
        Assert.Equal(new[] { "a" }, NJsonConvert.DeserializeObject<Holder>("{\"Items\":\"a\"}")!.Items);
        Assert.Equal(new[] { "a", "b" }, NJsonConvert.DeserializeObject<Holder>("{\"Items\":[\"a\",\"b\"]}")!.Items);
        Assert.Equal("{\"Items\":\"a\",\"Number\":0}", NJsonConvert.SerializeObject(new Holder { Items = ["a"] }));
        // StringToIntConverter takes the number as JSON text or as a number; non-numeric text
        // throws JsonSerializationException.
        Assert.Equal(12, NJsonConvert.DeserializeObject<Holder>("{\"Number\":\"12\"}")!.Number);
        Assert.Equal(7, NJsonConvert.DeserializeObject<Holder>("{\"Number\":7}")!.Number);
        Assert.Throws<JsonSerializationException>(() => NJsonConvert.DeserializeObject<Holder>("{\"Number\":\"x\"}"));

        var shape = NJsonConvert.DeserializeObject<IShape>("{\"Name\":\"sq\"}", new InterfaceConverter<Square, IShape>());
        Assert.Equal("sq", Assert.IsType<Square>(shape).Name);
    }

    [Fact]
    public void StringExtensions()
    {
        Assert.Equal("abc", "abcdef".Truncate(3));
        Assert.Equal("ab  ", "ab".FixLength(4));
        Assert.Equal("   ", "".FixLength(3));
        // The enum name matches case-insensitively here, and an unknown name returns the given
        // default.
        Assert.Equal(Status.Active, "active".ToEnumOrDefault(Status.Created));
        Assert.Equal(Status.Created, "nope".ToEnumOrDefault(Status.Created));
        Assert.Equal("Item Code", "ItemCode".ToLabel());
        // OnlyNumbers keeps the digits 1, 1, 9, 8, 7 as the long 11987, and gives 0 when there are
        // none.
        Assert.Equal(11987L, "(11) 98-7".OnlyNumbers());
        Assert.Equal(0L, "none".OnlyNumbers());
        // The acronym stays one word: HTTPServerError becomes http_server_error.
        Assert.Equal("http_server_error", "HTTPServerError".ToSnakeCase());
        // With 6, this call returns the text after the first six characters, HELLO and its space,
        // in title case.
        Assert.Equal("World Wide", "HELLO WORLD WIDE".FormatLabel(6));
    }

    [Fact]
    public void DirectoryHelperCreatesEachLevel()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Each segment is created under root in turn and the full path is returned; with no
        // segments the result is an empty string.
        var path = DirectoryHelper.CreateDirectoryRecursively(root, "a", "b");
        Assert.Equal(Path.Combine(root, "a", "b"), path);
        Assert.True(Directory.Exists(path));
        Assert.Equal(string.Empty, DirectoryHelper.CreateDirectoryRecursively());
    }

    [Fact]
    public void AttributesAreFound()
    {
        Assert.Equal("type", Attributes.GetAttribute<DescriptionAttribute, Described>()!.Description);
        Assert.Equal("type", Attributes.GetAttribute<DescriptionAttribute>(typeof(Described))!.Description);
        Assert.Equal("type", Attributes.GetAttribute<DescriptionAttribute>(new Described())!.Description);
        Assert.Null(Attributes.GetAttribute<DescriptionAttribute>(typeof(Person)));
        // Only Value carries a property-level Description, so one pair comes back and Plain is
        // skipped.
        var pair = Assert.Single(Attributes.GetAttributesWithProperties<DescriptionAttribute>(typeof(Described))!);
        Assert.Equal(("prop", "Value"), (pair.Item1.Description, pair.Item2.Name));
        Assert.Equal(new[] { "type", "prop" }, Attributes.GetAttributes<DescriptionAttribute>(typeof(Described))!.Select(a => a.Description));
        Assert.Equal("prop", Assert.Single(Attributes.GetPropertiesAttributes<DescriptionAttribute, Described>()!).Description);
    }

    [Fact]
    public void LockerSecondHolderIsNotNew()
    {
        var name = Guid.NewGuid().ToString("N");
        Assert.True(new Locker(name).CreatedNew);
        Assert.False(new Locker(name).CreatedNew);
    }

    [Fact]
    public void TokenCancellationFollowsParent()
    {
        using var parent = new CancellationTokenSource();
        // Cancelling the parent source must show on the linked token.
        using var tc = new TokenCancellation(parent.Token, ['q']);
        Assert.False(tc.Token.IsCancellationRequested);
        parent.Cancel();
        Assert.True(tc.Token.IsCancellationRequested);
    }

    [Fact]
    public void TableAndColumnNames()
    {
        // The number 7 is zero-padded to four digits and follows the vendor namespace and UID.
        var udt = new UserDefinedTableAttribute(new AppEnvironment { VendorNameSpace = "ABC" }, 7, "d", 1, false, true, false);
        Assert.Equal("ABC_UID0007", udt.Name);
        // A column name is uppercased and given a U_ prefix; a blank name throws
        // ArgumentException.
        Assert.Equal("U_PRICE", new SboColumnAttribute("price").Name);
        Assert.Throws<ArgumentException>(() => new SboColumnAttribute(" "));
    }
}
