using System;

namespace PTLite
{
	/// <summary> For javascript function export to clarify a string is referring to an html pane </summary>
	public class PaneAttribute : Attribute
	{
	}
}
