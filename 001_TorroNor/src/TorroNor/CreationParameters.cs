/*
 * Bundles a creation mode, a change mode and an XmlReader, each read and set through its own
 * getter and setter.
 */
#region

using System;
using System.Xml;

#endregion

namespace TorroNor
{
	public class CreationParameters
	{
	    private Int32 creationMode;

		private Int32 changeMode;

		private XmlReader reader;
		
		/// <summary>
		/// Defaults are ADD, CHANGE and no reader, so a caller sets only the values that differ.
		/// </summary>
		public CreationParameters ()
		{
		    this.creationMode = CreationMode.ADD;
		    this.changeMode = ChangeMode.CHANGE;
		    this.reader = null;
		}
		
		
		public XmlReader getReader ()
		{
			return this.reader;
		}
		
		public void setReader (XmlReader reader)
		{
			this.reader = reader;
		}

	    public Int32 getCreationMode()
	    {
	        return creationMode;
	    }

        public void setCreationMode(Int32 creationMode)
		{
			this.creationMode = creationMode;
		}
		
		public Int32 getChangeMode ()
		{
			return this.changeMode;
		}
		
		public void setChangeMode (Int32 changeMode)
		{
			this.changeMode = changeMode;
		}

	}
}
