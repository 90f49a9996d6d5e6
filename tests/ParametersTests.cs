/*
 * Checks three things about DictionaryFactory. Save followed by Load under the same section gives
 * back an equal dictionary. Compare tells a changed value, a swapped key, a missing key or one
 * null side from a match, while two nulls count as equal. Load gives null, rather than throwing,
 * for a missing file, broken XML or a section that is not in the file.
 */
using System.Collections;
using System.IO;
using ParametersControl;
using Xunit;

public class ParametersTests
{
    static Hashtable Settings()
    {
        return new Hashtable { { "IP", "127.0.0.1" }, { "Port", "5000" }, { "CommType", "TCP" } };
    }

    [Fact]
    public void SaveThenLoadGivesTheSameDictionary()
    {
        string file = Path.GetTempFileName();
        DictionaryFactory.Save(Settings(), file, "Parameters");

        IDictionary loaded = DictionaryFactory.Load(file, "Parameters");

        Assert.True(DictionaryFactory.Compare(Settings(), loaded));
        Assert.Equal("5000", loaded["Port"]);
        File.Delete(file);
    }

    [Fact]
    public void CompareTellsDifferentMissingKeyAndNullDictionaries()
    {
        Hashtable changed = Settings();
        changed["Port"] = "5001";
        Hashtable otherKey = Settings();
        otherKey.Remove("Port");
        // otherKey keeps the count of three and even the value 5000, only under Host, so Compare
        // must match keys and not just counts or values.
        otherKey["Host"] = "5000";
        Hashtable shorter = Settings();
        shorter.Remove("Port");

        Assert.False(DictionaryFactory.Compare(Settings(), changed));
        Assert.False(DictionaryFactory.Compare(Settings(), otherKey));
        Assert.False(DictionaryFactory.Compare(Settings(), shorter));
        Assert.False(DictionaryFactory.Compare(Settings(), null));
        Assert.False(DictionaryFactory.Compare(null, Settings()));
        Assert.True(DictionaryFactory.Compare(null, null));
    }

    [Fact]
    public void LoadGivesNullForMissingFileMalformedFileOrMissingSection()
    {
        string file = Path.GetTempFileName();
        Assert.Null(DictionaryFactory.Load(file + ".missing", "Parameters"));

        // The add element is never closed, so this file is not well-formed XML.
        File.WriteAllText(file, "<Parameters><add key=\"IP\" value=\"127.0.0.1\"></Parameters>");
        Assert.Null(DictionaryFactory.Load(file, "Parameters"));

        DictionaryFactory.Save(Settings(), file, "Parameters");
        // The file is valid here and saved under Parameters, so only the asked-for section
        // differs.
        Assert.Null(DictionaryFactory.Load(file, "Other"));
        File.Delete(file);
    }
}
