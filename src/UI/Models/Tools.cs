using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace enova365.TorbeLor.UI.Models;

/// <summary>
/// Helpers shared by every part of the add-on: the ERP log, message boxes, error texts and parsing
/// of the services' values.
/// </summary>
public static class Tools
{
    public static void SaveEnovaLog(string text)
    {
        Log.WriteLine(text);
    }

    public static void SaveEnovaError(Exception ex)
    {
        SaveEnovaLog(GetErrors(ex, true));
    }

    public static MessageBoxInformation GetMbox(string caption, string text, MessageBoxInformationType type = MessageBoxInformationType.Information)
    {
        return new MessageBoxInformation { Caption = caption, Text = text, Type = type };
    }

    /// <summary>
    /// The messages of the exception and its inner exceptions, a line each; the stack trace follows
    /// when asked, except for an ExceptionWithoutStack.
    /// </summary>
    public static string GetErrors(Exception ex, bool withStackTrace)
    {
        var errors = GetExceptionErrorsStr(ex);
        if (withStackTrace && !(ex is ExceptionWithoutStack))
            errors += "\r\n" + ex.StackTrace;
        return errors;
    }

    public static string GetExceptionErrorsStr(Exception ex)
    {
        var messages = new List<string>();
        for (var e = ex; e != null; e = e.InnerException)
            messages.Add(e.Message);
        return string.Join("\r\n", messages);
    }

    /// <summary>
    /// Digits only: "PL 123-456-32-18" gives "1234563218"; null gives an empty string.
    /// </summary>
    public static string ClearNip(string nip)
    {
        return new string((nip ?? string.Empty).Where(c => c >= '0' && c <= '9').ToArray());
    }

    /// <summary>
    /// A GUS voivodeship name in any case, e.g. "KUJAWSKO-POMORSKIE"; unknown text gives
    /// nieokreślone.
    /// </summary>
    public static Wojewodztwa ParseToWojewodztwa(string text)
    {
        var name = (text ?? string.Empty).Trim().Replace('-', '_');
        return Enum.GetNames<Wojewodztwa>().Contains(name, StringComparer.OrdinalIgnoreCase)
            ? Enum.Parse<Wojewodztwa>(name, true)
            : Wojewodztwa.nieokreślone;
    }

    public static string GetNodeText(XmlNode parent, string name)
    {
        return parent?[name]?.InnerText;
    }

    /// <summary>
    /// The date of an ISO date-time text: "2024-05-02T10:15:00+02:00" gives 2024-05-02; null or
    /// empty gives Date.Empty.
    /// </summary>
    public static Date ParseStringToDate(string text)
    {
        if (string.IsNullOrEmpty(text))
            return Date.Empty;
        var date = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture).Date;
        return new Date(date.Year, date.Month, date.Day);
    }
}
