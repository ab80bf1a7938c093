/// <summary>
/// Uniform random element of an array.
/// </summary>
public static class ArrayExt
{
	public static T Random<T>(this T[] array)
	{
		return array[UnityEngine.Random.Range(0, array.Length)];
	}
}
