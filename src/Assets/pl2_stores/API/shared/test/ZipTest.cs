/*
 * Round-trips a long string through CompressionUtility.ZipString and UnZipString. It logs the
 * original, compressed and restored lengths plus the first ten characters of each, so a matching
 * restored length and prefix show the round trip worked.
 */
using UnityEngine;

public class ZipTest : MonoBehaviour
{
	string str = "contrary to popular belief, Lorem Ipsum is not simply random text. It has roots in a piece of classical Latin literature from 45 BC, making it over 2000 years old. Martin Holloway, a Latin professor at Hampden-Sydney College in Virginia, looked up one of the more obscure Latin words, consectetur, from a Lorem Ipsum passage, and going through the cites of the word in classical literature, discovered the undoubtable source. Lorem Ipsum comes from sections 1.10.32 and 1.10.33 of \"de Finibus Bonorum et Malorum\" (The Extremes of Good and Evil) by Cicero, written in 45 BC. This book is a treatise on the theory of ethics, very popular during the Renaissance. The first line of Lorem Ipsum, \"Lorem ipsum dolor sit amet..\", comes from a line in section 1.10.32.";

	void Start()
	{
		// The builder starts with one copy and gets 100 more appended, so the input is 101 copies
		// of the passage, which makes it highly repetitive.
		var sb = new System.Text.StringBuilder(this.str);

		for (int i = 0; i < 100; i++)
		{
			sb.Append(this.str);
		}

		this.str = sb.ToString();

		string zippedMessage = CompressionUtility.ZipString(this.str);
		string unzippedMessage = CompressionUtility.UnZipString(zippedMessage);

		Debug.Log("initial message size=" + this.str.Length + " compressed message size=" + zippedMessage.Length + " uncompressed message size=" + unzippedMessage.Length);

		Debug.Log("str=" + this.str.Substring(0, 10));
		// Substring(0, 10) throws if the compressed string is shorter than ten characters.
		Debug.Log("zipped=" + zippedMessage.Substring(0, 10));
		Debug.Log("unzipped=" + unzippedMessage.Substring(0, 10));
	}
}
