/*
 * Starts the app from its command line and applies each argument to a RegistryData instance. Each
 * argument is looked up in the fixed InputParam table, copied, checked and then written by
 * reflection onto the property that the entry's PropertyName names. After that the data is saved,
 * and the app either opens MainWindow or exits. GetInputParam runs Check on each copy. Check
 * normalises or rejects the value, and for the two enum types it stores the parsed value in
 * m_object, where the explicit conversions read it. A help request or any failure prints to the
 * console and shuts down, and a Silent argument shuts down after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WebGateTool
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RegistryData data = new RegistryData("Software\\Mercury Interactive\\TestDirector\\WEB");
            data.LoadData();

            // LoadData runs first and Silent is forced to false afterwards. So whatever was loaded
            // into Silent is replaced, and only a Silent argument given on this run can end the
            // app without a window.
            data.Silent = false;

            // Help is recognised only when it is the sole argument and matches one of the three
            // spellings exactly, since == compares case-sensitively. "/?" given together with
            // other arguments goes through normal parsing instead.
            if (e.Args.Count() == 1)
            {
                if (e.Args[0] == "/?" || e.Args[0] == "/help" || e.Args[0] == "/h")
                {
                    ConsoleManager.Show();
                    // Prints one help block per table entry, then exits without applying or saving
                    // anything.
                    InputParam.GetHelpStrings().ForEach(x => Console.WriteLine(x));
                    this.Shutdown();
                    return;
                }
            }

            try
            {
                // Any exception from parsing, checking, setting or saving lands in the catch
                // below. Arguments applied before the failing one stay on data, but SaveData is
                // not reached, because it runs only after the whole loop.
                PerformSaveParams(e.Args, data);
            }
            catch (Exception ex)
            {
                ConsoleManager.Show();
                // PropertyInfo.SetValue wraps an exception thrown inside a property setter in
                // TargetInvocationException. Printing the inner message shows the setter's own
                // error instead of the wrapper's text.
                if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
                else
                {
                    Console.WriteLine(ex.Message);
                }
                this.Shutdown();
                return;
            }

            // Silent is true only if a Silent argument was applied, for example "/Silent", which
            // Check turns into "Y". In that case the app ends after saving and no window opens.
            if (data.Silent)
            {
                this.Shutdown();
                return;
            }

            // The window gets the same RegistryData instance that was loaded and then changed by
            // the arguments.
            new MainWindow(data).Show();
        }

        /// <summary>
        /// Applies the arguments left to right, so a setting given twice keeps the later value.
        /// With no arguments it returns before SaveData, so nothing is written.
        /// </summary>
        private void PerformSaveParams(string[] args, RegistryData data)
        {
            if (args.Count() == 0)
            {
                return;
            }

            foreach (string arg in args)
            {
                InputParam param = InputParam.GetInputParam(arg);

                // The property is resolved by the table entry's PropertyName, not by what the user
                // typed, so both "/S" and "/silent" reach the Silent property.
                System.Reflection.PropertyInfo prop = data.GetType().GetProperty(param.PropertyName);

                // Bool and the two enum types use the explicit conversions: the bool is true only
                // for "Y", and the enum conversions unbox the value Check stored. Every other
                // type, the numeric ones included, is passed as the Value string.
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

            // Reached only when every argument was parsed and applied without throwing.
            data.SaveData();
        }
    }

    /// <summary>
    /// A command-line parameter. The static m_params list holds one template per supported setting,
    /// and GetInputParam returns a checked copy that carries the user's value.
    /// </summary>
    public class InputParam
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string PropertyName { get; set; }

        public DataFieldType Type { get; set; }

        public bool RequiredValue { get; set; }

        public string Description { get; set; }

        public string Example { get; set; }

        /// <summary>
        /// The brackets depend on RequiredValue. ProxyPort, where it is true, gives
        /// "WebGateTool.exe [/ProxyPort]", and Silent, where it is false, gives "WebGateTool.exe
        /// &lt;/Silent&gt;".
        /// </summary>
        public string Usage
        {
            get
            {
                return string.Format("WebGateTool.exe {1}/{0}{2}", PropertyName, (RequiredValue) ? "[" : "<", (RequiredValue) ? "]" : ">");
            }
        }

        /// <summary>
        /// Parsed enum value, set only by Check for the QcchSslTypes and AddBasicAuthHeaderModes
        /// types. The matching explicit conversions cast it, so Check must have run on this
        /// instance first.
        /// </summary>
        private object m_object = null;

        #region Конструкторы

        /// <summary>
        /// These defaults apply before each table entry's object initializer runs. An entry that
        /// omits Type is therefore a String parameter, one that omits RequiredValue is optional,
        /// and Value starts empty.
        /// </summary>
        private InputParam()
        {
            Type = DataFieldType.String;
            Value = string.Empty;
            RequiredValue = false;

            m_object = null;
        }

        /// <summary>
        /// Copies every property except m_object, so setting Value on the copy leaves the shared
        /// template in m_params unchanged. Check later fills m_object on the copy.
        /// </summary>
        private InputParam(InputParam param)
        {
            Name = param.Name;
            Value = param.Value;
            PropertyName = param.PropertyName;
            Type = param.Type;
            RequiredValue = param.RequiredValue;
            Description = param.Description;
            Example = param.Example;
        }

        #endregion

        public static InputParam GetInputParam(string arg)
        {
            // Splitting the raw argument into a name and a value is left to CommandLineArgParser.
            inputParamArgs paramArgs = CommandLineArgParser.PerformExtractInputParam(arg);

            // Either the long PropertyName or the short Name may match, ignoring case, and the
            // first match in list order wins. For example, a parsed name "prp" finds the ProxyPort
            // entry through its Name "PrP".
            InputParam param =
                m_params.FirstOrDefault(
                    p => p.PropertyName.Equals(paramArgs.Name, StringComparison.InvariantCultureIgnoreCase) ||
                         p.Name.Equals(paramArgs.Name, StringComparison.InvariantCultureIgnoreCase));

            // An unknown name stops the whole run through the catch in Application_Startup.
            if (param == null)
            {
                throw new Exception(string.Format("\"{0}\" is unknown parameter.", paramArgs.Name));
            }

            InputParam inputParam = new InputParam(param);
            inputParam.Value = paramArgs.Value;

            // Checking happens here, before the caller sets anything, so an invalid value throws
            // before its property changes.
            inputParam.Check();

            return inputParam;
        }

        /// <summary>
        /// Checks and normalises Value by Type, and throws with the parameter's help text appended
        /// when the value is invalid. An optional parameter with an empty value gets a default
        /// instead of being checked: "Y" for Bool, empty for String, "0" for the numeric types.
        /// </summary>
        public void Check()
        {
            switch (Type)
            {
                case DataFieldType.Bool:
                    // An optional bool given without a value means yes, so "/Silent" becomes
                    // Silent = "Y".
                    if (TrySetValueIfEmpty("Y"))
                    {
                        return;
                    }

                    // Y and N are accepted in any case. A required bool given with no value, such
                    // as "/UseProxy", fails here.
                    if (string.IsNullOrEmpty(Value) ||
                        !("Y".Equals(Value, StringComparison.InvariantCultureIgnoreCase) ||
                          "N".Equals(Value, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" must be \"{1}\" or \"{2}\".\n{3}",
                            PropertyName, "Y", "N", GetHelpString(this)));
                    }
                    break;
                case DataFieldType.String:
                    if (TrySetValueIfEmpty(string.Empty))
                    {
                        return;
                    }

                    // Only a required parameter reaches this point with an empty value. So an
                    // empty LogPath is rejected, while an empty ProxyUserName is kept.
                    if (string.IsNullOrEmpty(Value))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" cannot be empty.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }
                    break;
                case DataFieldType.Integer:
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    int intValue;
                    if (!int.TryParse(Value, out intValue))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" is not valid.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }
                    // Rewrites Value from the parsed number, so "+0120", for example, is stored as
                    // "120".
                    Value = Convert.ToString(intValue);
                    break;
                case DataFieldType.UInt:
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    uint uintValue;
                    // uint parsing rejects negatives, so a value of "-5" throws here.
                    if (!uint.TryParse(Value, out uintValue))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" is not valid.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }
                    Value = Convert.ToString(uintValue);
                    break;
                case DataFieldType.UInt16:
                    if (TrySetValueIfEmpty("0"))
                    {
                        return;
                    }

                    ushort uint16Value;
                    // ushort limits the value to 0 through 65535, so "/ProxyPort=70000" fails to
                    // parse and throws.
                    if (!ushort.TryParse(Value, out uint16Value))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" is not valid.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }
                    Value = Convert.ToString(uint16Value);
                    break;
                // The enum types get no empty-value default. Value goes straight to
                // EnumUtils.TryParseEnum, and a successful result is kept in m_object for the
                // explicit conversion.
                case DataFieldType.QcchSslTypes:
                    QcchSslTypes sslValue;
                    if (!EnumUtils.TryParseEnum(Value, out sslValue))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" is not valid.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }

                    m_object = sslValue;
                    break;
                case DataFieldType.AddBasicAuthHeaderModes:
                    AddBasicAuthHeaderModes addMode;
                    if (!EnumUtils.TryParseEnum(Value, out addMode))
                    {
                        throw new Exception(string.Format("The value of parameter \"{0}\" is not valid.\n{1}", PropertyName,
                            GetHelpString(this)));
                    }

                    m_object = addMode;
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the parameter is optional and Value is null or empty, after
        /// replacing Value with newValue; the caller then skips checking. For a required parameter
        /// it always returns false, so the value is checked as given.
        /// </summary>
        private bool TrySetValueIfEmpty(string newValue)
        {
            if (!RequiredValue && string.IsNullOrEmpty(Value))
            {
                Value = newValue;
                return true;
            }
            return false;
        }

        public static List<string> GetHelpStrings()
        {
            // Builds one help block per table entry, in the order of m_params.
            return m_params.Select(h => GetHelpString(h)).ToList();
        }

        /// <summary>
        /// For Silent this gives "Usage: WebGateTool.exe &lt;/Silent&gt;", then "Options: /S |
        /// /Silent - UI will not be shown", then "Example: WebGateTool.exe /Silent" and a separator
        /// line. Entries without a Description show nothing after the dash.
        /// </summary>
        public static string GetHelpString(InputParam param)
        {
            return string.Format("Usage: {0}\nOptions: /{1} | /{2} - {3}\nExample: WebGateTool.exe {4}\n==============",
                param.Usage, param.Name, param.PropertyName, param.Description, param.Example);
        }

        #region Явное преобразование к другим типам

        /// <summary>
        /// Any value other than "Y" or "y", including empty, converts to false.
        /// </summary>
        public static explicit operator bool(InputParam param)
        {
            return "Y".Equals(param.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public static explicit operator string(InputParam param)
        {
            return param.Value;
        }

        public static explicit operator int(InputParam param)
        {
            return Convert.ToInt32(param.Value);
        }

        public static explicit operator QcchSslTypes(InputParam param)
        {
            return (QcchSslTypes)param.m_object;
        }

        public static explicit operator AddBasicAuthHeaderModes(InputParam param)
        {
            return (AddBasicAuthHeaderModes)param.m_object;
        }

        #endregion

        /// <summary>
        /// Every PropertyName must name a public property of RegistryData, because
        /// PerformSaveParams looks it up by reflection. The list order sets the order of the help
        /// output and decides which entry GetInputParam takes first.
        /// </summary>
        private static List<InputParam> m_params = new List<InputParam>
        {
            #region Все настройки приложения
            new InputParam
            {
                // Silent is the only Bool entry without RequiredValue, so it is the only bool
                // switch that can be given without "=Y" or "=N".
                PropertyName = "Silent",
                Name = "S",
                Type = DataFieldType.Bool,
                Example = "/Silent",
                Description = "UI will not be shown"
            },
            new InputParam
            {
                PropertyName = "UseProxy",
                Name = "P",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UseProxy=N"
            },
            new InputParam
            {
                PropertyName = "UseIEProxy",
                Name = "IE",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UseIEProxy=Y"
            },
            new InputParam
            {
                PropertyName = "BypassProxy",
                Name = "BP",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/BypassProxy=Y"
            },
            new InputParam
            {
                PropertyName = "ProxyPort",
                Name = "PrP",
                Type = DataFieldType.UInt16,
                RequiredValue = true,
                Example = "/ProxyPort=443"
            },
            new InputParam
            {
                PropertyName = "ProxyUrl",
                Name = "PrU",
                Type = DataFieldType.String,
                RequiredValue = true,
                Example = "/ProxyUrl=\"proxy-server.com\""
            },
            new InputParam
            {
                PropertyName = "ProxyUserDomain",
                Name = "PrUD",
                Type = DataFieldType.String,
                Example = "/ProxyUserDomain=\"domain\""
            },
            new InputParam
            {
                PropertyName = "ProxyUserName",
                Name = "PrUN",
                Type = DataFieldType.String,
                Example = "/ProxyUserName=\"name\""
            },
            new InputParam
            {
                PropertyName = "ProxyPassword",
                Name = "PrUP",
                Type = DataFieldType.String,
                Example = "/ProxyPassword=\"pass\""
            },
            new InputParam
            {
                PropertyName = "ProxyAlwaysAskCreds",
                Name = "PrAC",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ProxyAlwaysAskCreds=Y"
            },
            new InputParam
            {
                PropertyName = "ShouldFilterCertificates",
                Name = "CeF",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ShouldFilterCertificates=Y"
            },
            new InputParam
            {
                PropertyName = "CertSNForNotspecifyMode",
                Name = "CeNS",
                Type = DataFieldType.String,
                Example = "/CertSNForNotspecifyMode=\"12 234 234 adfkj12\""
            },
            new InputParam
            {
                PropertyName = "CertSNForInteractiveMode",
                Name = "CeI",
                Type = DataFieldType.String,
                Example = "/CertSNForInteractiveMode=\"12 234 234 adfkj12\""
            },
            new InputParam
            {
                PropertyName = "CertSNForNoninteractiveMode",
                Name = "CeNI",
                Type = DataFieldType.String,
                Example = "/CertSNForNoninteractiveMode=\"12 234 234 adfkj12\""
            },
            new InputParam
            {
                PropertyName = "IISUserDomain",
                Name = "SUD",
                Type = DataFieldType.String,
                Example = "/IISUserDomain=\"domain\""
            },
            new InputParam
            {
                PropertyName = "IISUserName",
                Name = "SUN",
                Type = DataFieldType.String,
                Example = "/IISUserName=\"name\""
            },
            new InputParam
            {
                PropertyName = "IISPassword",
                Name = "SUP",
                Type = DataFieldType.String,
                Example = "/IISPassword=\"pass\""
            },
            new InputParam
            {
                PropertyName = "IISAlwaysAskCreds",
                Name = "SAC",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/IISAlwaysAskCreds=Y"
            },
            new InputParam
            {
                PropertyName = "ConnectionTimeout",
                Name = "CTO",
                Type = DataFieldType.UInt,
                RequiredValue = true,
                Example = "/ConnectionTimeout=120"
            },
            new InputParam
            {
                PropertyName = "AcceptCompressedResponse",
                Name = "ACR",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/AcceptCompressedResponse=Y"
            },
            new InputParam
            {
                PropertyName = "UserAgent",
                Name = "UA",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/UserAgent=Y"
            },
            new InputParam
            {
                PropertyName = "SslType",
                Name = "SslT",
                Type = DataFieldType.QcchSslTypes,
                Example = "/SslType=ssl3"
            },
            new InputParam
            {
                PropertyName = "AddBasicAuthHeader",
                Name = "ABAH",
                Type = DataFieldType.AddBasicAuthHeaderModes,
                Example = "/AddBasicAuthHeader=Once"
            },
            new InputParam
            {
                PropertyName = "ForceAddBasicAuthHeader",
                Name = "FABAH",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/ForceAddBasicAuthHeader=N"
            },
            new InputParam
            {
                PropertyName = "MakeLog",
                Name = "ML",
                Type = DataFieldType.Bool,
                RequiredValue = true,
                Example = "/MakeLog=Y"
            },
            new InputParam
            {
                PropertyName = "LogPath",
                Name = "LP",
                Type = DataFieldType.String,
                RequiredValue = true,
                Example = "/LogPath=\"C:\\Logs\""
            },
            #endregion
        };
    }

    /// <summary>
    /// Name and value split from one raw argument by CommandLineArgParser. GetInputParam matches
    /// Name against both names of each table entry.
    /// </summary>
    public class inputParamArgs
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
