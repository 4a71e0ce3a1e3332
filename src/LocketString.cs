/*
 * Static string helpers for the app: localized text from the WPF application resources,
 * query-string building on URLs, and JSON parsing into dictionaries or lists that fall back to an
 * empty collection when the input is blank or cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Newtonsoft.Json;

namespace LOCKet
{
  public static class LocketString
  {
    /// <summary>
    /// Looks the key up in the current application's resources; a missing key makes FindResource
    /// throw, and a resource that is not a string makes the cast throw.
    /// </summary>
    public static string LoadLktString(string strid)
    {
      return (string) Application.Current.FindResource(strid);
    }

    /// <summary>
    /// The resource text is the format string and para fills its {0} slot; a resource with a {1} or
    /// higher slot throws a FormatException.
    /// </summary>
    public static string LoadLktStringWithParameters(string strid, string para)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendFormat(LocketString.LoadLktString(strid), para);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Appends parameter=value, both trimmed but not escaped, using "&amp;" if a "?" appears
    /// anywhere in url and "?" otherwise; for example "page" gives "page?k=v", and "page?x=1" gives
    /// "page?x=1&amp;k=v".
    /// </summary>
    public static string AddQueryParameter(this string url, string parameter, string value)
    {
      StringBuilder stringBuilder = new StringBuilder(url);
      if (stringBuilder.ToString().Contains("?"))
      {
        stringBuilder.Append("&");
        stringBuilder.Append(parameter.Trim());
        stringBuilder.Append("=");
        stringBuilder.Append(value.Trim());
      }
      else
      {
        stringBuilder.Append("?");
        stringBuilder.Append(parameter.Trim());
        stringBuilder.Append("=");
        stringBuilder.Append(value.Trim());
      }
      return stringBuilder.ToString();
    }

    public static Dictionary<string, T> Convert2Dictionary<T>(this string jsonString)
    {
      Dictionary<string, T> dictionary = new Dictionary<string, T>();
      // A null jsonString throws here at Trim, while blank or whitespace-only text returns the
      // empty dictionary.
      if (!string.IsNullOrEmpty(jsonString.Trim()))
      {
        try
        {
          // Malformed JSON is caught below and leaves the empty dictionary in place.
          dictionary = JsonConvert.DeserializeObject<Dictionary<string, T>>(jsonString.Trim());
        }
        catch
        {
        }
      }
      return dictionary;
    }

    public static Dictionary<string, object> Convert2Dictionary(this string jsonString)
    {
      return jsonString.Convert2Dictionary<object>();
    }

    public static List<T> Convert2List<T>(this string jsonString)
    {
      List<T> objList = new List<T>();
      if (!string.IsNullOrEmpty(jsonString.Trim()))
      {
        try
        {
          objList = JsonConvert.DeserializeObject<List<T>>(jsonString.Trim());
        }
        catch
        {
        }
      }
      return objList;
    }
  }
}
