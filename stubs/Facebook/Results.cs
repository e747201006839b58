// Stand-in for the Facebook SDK's result types (Facebook.Unity): the raw JSON answer and its parsed dictionary.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult
	{
		IEnumerable<string> To { get; }
	}

	public interface ILoginResult : IResult { }

	class Result : IGraphResult, IAppRequestResult, ILoginResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public Texture2D Texture { get; set; }
		public IEnumerable<string> To { get; set; }

		// Parsed from RawResult: objects are Dictionary<string, object>, arrays List<object>.
		public IDictionary<string, object> ResultDictionary
		{
			get
			{
				if ( string.IsNullOrEmpty( RawResult ) )
					return new Dictionary<string, object>();
				// Each read parses RawResult again and gives a new dictionary, so a change to one
				// is not seen by the next read; the SDK's results parse their raw text once.
				using ( var doc = JsonDocument.Parse( RawResult ) )
					return Convert( doc.RootElement ) as IDictionary<string, object>;
			}
		}

		public Result Set( Dictionary<string, object> answer )
		{
			RawResult = JsonSerializer.Serialize( answer );
			return this;
		}

		static object Convert( JsonElement e )
		{
			switch ( e.ValueKind ) {
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary( p => p.Name, p => Convert( p.Value ) );
				case JsonValueKind.Array: return e.EnumerateArray().Select( Convert ).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: long l; return e.TryGetInt64( out l ) ? l : (object)e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
