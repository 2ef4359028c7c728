// Stand-in for the host program's language manager (ILanguageManager): translations by group and id from tables it is
// given, and a language change told to the advised ILanguageUsers.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.Host.Stubs
{
  public class LanguageManager : ILanguageManager
  {
    private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
    private readonly List<ILanguageUser> users = new List<ILanguageUser>();
    private string language = "en";

    /// <summary>Adds the text of an id in a group (null or "" for ids without a group) for a language.</summary>
    public void Add(string language, string group, string id, string text)
    {
      texts[Key(language, group, id)] = text;
    }

    /// <summary>The current language; changing it tells every advised user.</summary>
    public string Language
    {
      get { return language; }
      set
      {
        language = value;
        foreach (ILanguageUser user in users.ToArray())
          user.OnLanguageChanged(this, EventArgs.Empty);
      }
    }

    public string GetString(string id)
    {
      return GetString(null, id);
    }

    /// <summary>The text for the id in the current language, or the id itself when there is none.</summary>
    public string GetString(string group, string id)
    {
      string text;
      return texts.TryGetValue(Key(language, group, id), out text) ? text : id;
    }

    public void Advice(ILanguageUser user)
    {
      users.Add(user);
    }

    public void UnAdvice(ILanguageUser user)
    {
      users.Remove(user);
    }

    private static string Key(string language, string group, string id)
    {
      return language + "\n" + group + "\n" + id;
    }
  }
}
