// Stand-in for TinyJson, which no registry serves: FromJson<T>() hands on to System.Text.Json.
using System.Text.Json;

namespace TinyJson
{
	internal static class JSONParser
	{
		public static T FromJson<T>(this string json) => JsonSerializer.Deserialize<T>(json);
	}
}
