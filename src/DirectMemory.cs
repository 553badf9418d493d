/*
 * Wraps a string-to-string map that MyDatabase fills when the object is constructed.
 */
using System.Collections.Generic;

public class DirectMemory
{
	public Dictionary<string, string> data;

	public DirectMemory()
	{
		this.data = MyDatabase.GetInstance().GetDirectMemory();
	}
}
