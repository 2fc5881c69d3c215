/*
 * One level's sound entry: a music event name plus voice-over event-name lists per situation.
 */
using
System.Collections.Generic;

namespace GalriVo.DWU
{
	public class SoundData
	{
		public string LevelID;
		public string Music;
		public List<string> Win;
		public List<string> Lose;
		public List<string> Idle;
		public List<string> Random;
		public List<string> TurnLimit;
		public List<string> SomethingRight;
	}
}
