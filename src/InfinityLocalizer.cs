/*
 * Adapts the ValvaRel localizer base to LocaleTable's forced-language string lookup.
 */
using GalriVo.Utility;

public class InfinityLocalizer : ValvaRel.Localizer
{
	public InfinityLocalizer()
	{
	}

    public override string GetLoc(string id)
    {
        return LocaleTable.GetInstance().LanguageForced(id);
    }
}
