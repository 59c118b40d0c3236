/*
 * Builds a new list of the two offered languages, en-US and de-DE, on every call.
 */
using System.Collections.Generic;

using LorraVo.Core.Services.Languages;

namespace LorraVo.Languages {
  public class LanguageProvider {
    public static IList<Language> GetAvailableLanguages() {
      return new List<Language> {new Language("en-US"), new Language("de-DE")};
    }
  }
}
