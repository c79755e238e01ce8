/*
 * Logs the string form of BigInteger values from a thousand up to 590 quintillion, each labeled
 * with the expected name, so the formatting can be checked by eye. The 590 case multiplies an int
 * by a BigInteger, and the last line logs without a label.
 */
using UnityEngine;

public class BigIntegerTest : MonoBehaviour
{
	void Start()
	{
		Debug.Log("1 thousand=" + new BigInteger(1000));
		Debug.Log("1 million=" + new BigInteger(1000000));
		Debug.Log("1.2 million=" + new BigInteger(1200000));
		Debug.Log("1 billion=" + new BigInteger(1000000000));
		Debug.Log("4.54 billion=" + new BigInteger(4540000000));
		Debug.Log("1 trillion=" + new BigInteger(1000000000000));
		Debug.Log("8.32 trillion=" + new BigInteger(8320000000000));
		Debug.Log("1 quadrillion=" + new BigInteger(1000000000000000));
		Debug.Log("1 quintillion=" + new BigInteger(1000000000000000000));
		Debug.Log("590 quintillion=" + 590 * new BigInteger(1000000000000000000));
		Debug.Log(new BigInteger(1500000000000000000));
	}
}
