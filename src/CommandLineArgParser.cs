/*
 * Splits a command-line argument of the form /name=value into its name and value with two regular
 * expressions compiled once in static fields. For "/port=8080" the name pattern starts after the
 * first slash and stops before the first equals sign, giving "port". The value pattern takes
 * everything after the first equals sign, giving "8080". A pattern that finds no match yields an
 * empty Value.
 */
using System.Text.RegularExpressions;

namespace WebGateTool {
  public static class CommandLineArgParser {
    private const string EXTRACT_PARAM_NAME_REGEX = @"(?<=/).*?[^=]*";
    private const string EXTRACT_PARAM_VALUE_REGEX = @"(?<==).*";

    private static Regex m_extractParamNameRgx = GetRegex(EXTRACT_PARAM_NAME_REGEX);
    private static Regex m_extractParamValueRgx = GetRegex(EXTRACT_PARAM_VALUE_REGEX);
        

    /// <summary>
    /// Both parts are extracted independently, so an argument without a slash still gets a value,
    /// and one without an equals sign gets an empty value.
    /// </summary>
    public static inputParamArgs PerformExtractInputParam(string inputArg)
    {
        return new inputParamArgs()
        {
            Name = PerformExtractParamName(inputArg),
            Value = PerformExtractParamValue(inputArg)
        };
    }

    private static Regex GetRegex(string pattern)
    {
        // Singleline lets '.' match newlines, so a value spanning lines is kept whole.
        return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
    }

    private static string PerformExtractParamName(string inputArg)
    {
        return m_extractParamNameRgx.Match(inputArg).Value;
    }

    private static string PerformExtractParamValue(string inputArg)
    {
        return m_extractParamValueRgx.Match(inputArg).Value;
    }
  }
}
