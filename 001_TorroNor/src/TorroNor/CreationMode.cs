/*
 * Three integer flags, ADD, MERGE and NO_ADD, used as CreationParameters' creation mode.
 */
using System;

namespace TorroNor
{
	public class CreationMode
	{
		public static Int32 ADD = 0;
		public static Int32 MERGE = 1;
		public static Int32 NO_ADD = 2;
	}
}
