/*
 * Pairs a double value with a language manager; the constructor sets both, and only this class can
 * change them afterwards.
 */
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public class GeoPosConversionHelper
    {
		public GeoPosConversionHelper(double value, ILanguageManager languageManager)
		{
			Value = value;
			LanguageManager = languageManager;
		}

		public double Value { get; private set; }
		public ILanguageManager LanguageManager { get; private set; }
    }
}
