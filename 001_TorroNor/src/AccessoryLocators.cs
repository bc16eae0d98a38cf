/*
 * Holds locator names and builds formatStr once as head, separator, type, separator, so "a", "_",
 * "b" gives "a_b_".
 */
using UnityEngine;

public class AccessoryLocators
{
	string head;
	string separator;
	string type;
	
	string[] locations;
	
	public string formatStr;
	
	public AccessoryLocators(string[] locs, string h, string sep, string t)
	{
		head = h;
		separator = sep;
		type = t;
		locations = locs;
		
		formatStr = string.Format("{0}{1}{2}{1}", head, separator, type);
	}
}
