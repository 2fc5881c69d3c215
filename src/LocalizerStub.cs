/*
 * Localizer that returns each id unchanged, so text shows raw ids.
 */
using ValvaRel;

public class LocalizerStub : Localizer {
	public override string GetLoc(string id) {
		return id;
	}
}
