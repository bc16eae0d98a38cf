/*
 * Two integer flags, CHANGE and NO_CHANGE, used as CreationParameters' change mode.
 */
#region

using System;

#endregion

namespace TorroNor
{
	public class ChangeMode
	{
		public static Int32 CHANGE = 0;
		public static Int32 NO_CHANGE = 1;
	}
}
