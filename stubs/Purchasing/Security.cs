// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and its generated GooglePlayTangle/AppleTangle: the stand-in store signs its receipts with this run's key, and the validator accepts only receipts so signed for this app.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt { string productID { get; } }

	class GooglePlayReceipt : IPurchaseReceipt { public string productID { get; set; } }

	/// <summary>The stand-in store's key, made anew each run.</summary>
	public static class GooglePlayTangle
	{
		static readonly byte[] data = RandomNumberGenerator.GetBytes(32);
		public static byte[] Data() => data;
	}

	/// <summary>Not read: the stand-in store signs only Google Play receipts.</summary>
	public static class AppleTangle { public static byte[] Data() => new byte[0]; }

	public class CrossPlatformValidator
	{
		readonly byte[] googleKey;
		readonly string bundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			googleKey = googlePublicKey;
			bundleId = appBundleId;
		}

		/// <summary>Throws on any receipt the stand-in store did not sign for this app.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			var receipt = JsonNode.Parse(unityIAPReceipt);
			var payload = (string)receipt["Payload"];
			if ((string)receipt["Signature"] != Sign(googleKey, payload)) throw new Exception("Invalid signature");
			var purchase = JsonNode.Parse(payload);
			if ((string)purchase["packageName"] != bundleId) throw new Exception("Invalid bundle id");
			return new IPurchaseReceipt[] { new GooglePlayReceipt { productID = (string)purchase["productId"] } };
		}

		internal static string MakeReceipt(string productId, string transactionId)
		{
			var payload = new JsonObject { ["orderId"] = transactionId, ["packageName"] = Application.bundleIdentifier, ["productId"] = productId }.ToJsonString();
			return new JsonObject { ["Store"] = "GooglePlay", ["TransactionID"] = transactionId, ["Payload"] = payload, ["Signature"] = Sign(GooglePlayTangle.Data(), payload) }.ToJsonString();
		}

		static string Sign(byte[] key, string payload) => Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(payload)));
	}
}
