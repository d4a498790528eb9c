/*
 * Tests the command-line switches from parsing through to the saved settings. RegistryCollection
 * is the xUnit collection that every registry test joins, so those tests run one after another; it
 * also supplies the test key, a loader and a cleaner. ApplySwitches repeats App's handling: it
 * parses each argument into an InputParam, sets the named RegistryData property with the matching
 * conversion, and then saves once. The tests cover the help text, round-trips, the switch table's
 * property types, refused input and bare switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace WebGateTool.Tests
{
    /// <summary>
    /// The tests that share the emulated registry and the certificate store, one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class RegistryCollection
    {
        public const string Name = "registry";

        /// <summary>
        /// Clear deletes this whole tree, so everything a test writes under TestKey goes with it.
        /// </summary>
        public const string TestRoot = @"Software\WebGateTool.Tests";
        public const string TestKey = TestRoot + @"\WEB";

        public static RegistryData LoadNew()
        {
            RegistryData data = new RegistryData(TestKey);
            data.LoadData();
            return data;
        }

        /// <summary>
        /// Passing false means a missing tree is not an error, so this also works when nothing has
        /// been written yet.
        /// </summary>
        public static void Clear()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestRoot, false);
        }
    }

    [Collection(RegistryCollection.Name)]
    public class SwitchTests
    {
        public SwitchTests()
        {
            RegistryCollection.Clear();
        }

        /// <summary>
        /// App.PerformSaveParams, step for step: App is a WPF Application and can't be loaded here.
        /// </summary>
        internal static void ApplySwitches(RegistryData data, params string[] args)
        {
            // Arguments are applied in turn, so a later switch for the same property wins, and a
            // proxy setter can turn off a flag that an earlier switch set.
            foreach (string arg in args)
            {
                InputParam param = InputParam.GetInputParam(arg);
                PropertyInfo prop = data.GetType().GetProperty(param.PropertyName);
                // The switch's declared type picks which explicit conversion of InputParam is
                // used; any other type is passed as a string.
                switch (param.Type)
                {
                    case DataFieldType.Bool:
                        prop.SetValue(data, (bool)param, null);
                        break;
                    case DataFieldType.QcchSslTypes:
                        prop.SetValue(data, (QcchSslTypes)param, null);
                        break;
                    case DataFieldType.AddBasicAuthHeaderModes:
                        prop.SetValue(data, (AddBasicAuthHeaderModes)param, null);
                        break;
                    default:
                        prop.SetValue(data, (string)param, null);
                        break;
                }
            }
            // Saved once, after every switch has been applied.
            data.SaveData();
        }

        [Fact]
        public void HelpHasOneBlockPerSwitchAndEveryExampleIsAccepted()
        {
            List<string> help = InputParam.GetHelpStrings();

            // There are 26 help blocks, and the first one is for /Silent.
            Assert.Equal(26, help.Count);
            Assert.Equal("Usage: WebGateTool.exe [/ProxyPort]\nOptions: /PrP | /ProxyPort - \nExample: WebGateTool.exe /ProxyPort=443\n==============",
                help.Single(h => h.Contains("/ProxyPort]")));
            Assert.StartsWith("Usage: WebGateTool.exe </Silent>", help[0]);

            foreach (string block in help)
            {
                // Takes the text after the program name on the Example line, drops its quotes, and
                // requires GetInputParam to parse it without throwing.
                string example = block.Split('\n').Single(l => l.StartsWith("Example: ")).Substring("Example: WebGateTool.exe ".Length);
                InputParam.GetInputParam(example.Replace("\"", string.Empty));
            }
        }

        [Fact]
        public void SwitchesAreSavedAndLoadedBack()
        {
            RegistryData data = RegistryCollection.LoadNew();

            // "08080" loads back as "8080", "tls" matches Tls in any case, "2" is a defined number
            // of AddBasicAuthHeaderModes that gives Always, and a bare "/S" sets Silent.
            ApplySwitches(data, "/UseProxy=Y", "/PrP=08080", "/PrU=proxy.example", "/SslT=tls", "/abah=2", "/S");

            RegistryData loaded = RegistryCollection.LoadNew();
            // Silent is checked on data, not on the reloaded copy, because SaveData does not store
            // it.
            Assert.True(data.Silent);
            Assert.True(loaded.UseProxy);
            Assert.Equal("8080", loaded.ProxyPort);
            Assert.Equal("proxy.example", loaded.ProxyUrl);
            Assert.Equal(QcchSslTypes.Tls, loaded.SslType);
            Assert.Equal(AddBasicAuthHeaderModes.Always, loaded.AddBasicAuthHeader);
        }

        [Fact]
        public void EverySwitchSetsAWritablePropertyOfItsType()
        {
            // Reads InputParam's private static table by reflection, so renaming that field breaks
            // this test.
            var table = (List<InputParam>)typeof(InputParam).GetField("m_params", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            foreach (InputParam param in table)
            {
                PropertyInfo prop = typeof(RegistryData).GetProperty(param.PropertyName);
                // The same type mapping that ApplySwitches uses.
                Type expected = param.Type == DataFieldType.Bool ? typeof(bool)
                    : param.Type == DataFieldType.QcchSslTypes ? typeof(QcchSslTypes)
                    : param.Type == DataFieldType.AddBasicAuthHeaderModes ? typeof(AddBasicAuthHeaderModes)
                    : typeof(string);
                // The property name is the failure message, so it names the table entry at fault.
                Assert.True(prop != null && prop.GetSetMethod() != null, param.PropertyName);
                Assert.Equal(expected, prop.PropertyType);
            }
        }

        [Theory]
        [InlineData("/Unknown=1", "\"Unknown\" is unknown parameter.")]
        [InlineData("/UseProxy=yes", "The value of parameter \"UseProxy\" must be \"Y\" or \"N\".")]
        [InlineData("/UseProxy", "The value of parameter \"UseProxy\" must be \"Y\" or \"N\".")]
        [InlineData("/ProxyPort=70000", "The value of parameter \"ProxyPort\" is not valid.")]
        [InlineData("/CTO=-1", "The value of parameter \"ConnectionTimeout\" is not valid.")]
        [InlineData("/ProxyUrl", "The value of parameter \"ProxyUrl\" cannot be empty.")]
        [InlineData("/SslType=tls13", "The value of parameter \"SslType\" is not valid.")]
        [InlineData("/SslType=7", "The value of parameter \"SslType\" is not valid.")]
        [InlineData("/AddBasicAuthHeader=Y", "The value of parameter \"AddBasicAuthHeader\" is not valid.")]
        public void BadSwitchIsRefused(string arg, string message)
        {
            // Assert.Throws requires exactly Exception, not a subclass of it.
            Exception ex = Assert.Throws<Exception>(() => InputParam.GetInputParam(arg));

            // StartsWith is used because the message may go on after this text.
            Assert.StartsWith(message, ex.Message);
        }

        [Fact]
        public void BareOptionalSwitchTakesItsDefault()
        {
            // Only switches that allow it take a default when bare: /Silent gives true and /PrUN
            // gives an empty string, while a bare /UseProxy or /ProxyUrl is refused.
            Assert.True((bool)InputParam.GetInputParam("/Silent"));
            Assert.Equal(string.Empty, (string)InputParam.GetInputParam("/PrUN"));
        }
    }
}
