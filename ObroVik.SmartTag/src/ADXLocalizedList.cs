using System.Collections.Generic;
using System.Globalization;

namespace ObroVik.SmartTag{
/// <summary>
/// The localized texts of a smart tag library's name or description, one per culture (LCID).
/// </summary>
public class ADXLocalizedList
{
	private readonly List<KeyValuePair<int, string>> texts = new List<KeyValuePair<int, string>>();

	/// <summary>
	/// Gives the list the text for a culture, replacing the one it had for that culture.
	/// </summary>
	public void Add(int lcid, string text)
	{
		texts.RemoveAll(t => t.Key == lcid);
		texts.Add(new KeyValuePair<int, string>(lcid, text));
	}

	public void Clear()
	{
		texts.Clear();
	}

	/// <summary>
	/// The text of the current UI culture, else the first text given, else an empty string.
	/// </summary>
	public override string ToString()
	{
		int lcid = CultureInfo.CurrentUICulture.LCID;
		foreach (KeyValuePair<int, string> text in texts)
		{
			if (text.Key == lcid)
			{
				return text.Value;
			}
		}
		return texts.Count > 0 ? texts[0].Value : string.Empty;
	}
}
}
