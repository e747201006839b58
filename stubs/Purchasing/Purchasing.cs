// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the products asked for, at prices of 0.99, 1.99… in order, answers every purchase (a moment later, as the store's dialog takes) unpaid unless a test sets the next one paid, and has nothing to restore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; }
		public string id { get; }
		public string storeSpecificId { get; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString, localizedTitle, localizedDescription, isoCurrencyCode;
		public decimal localizedPrice;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
		public string receipt, transactionID;
		public bool hasReceipt => receipt != null;
	}

	public class ProductCollection { public Product[] all; }

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreExtension { }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public interface IStoreConfiguration { }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}

		public T Configure<T>() where T : IStoreConfiguration => (T)(IStoreConfiguration)this;

		void IGooglePlayConfiguration.SetPublicKey(string key) { }
	}

	public static class UnityPurchasing
	{
		/// <summary>Only a test's own call sets this: the next purchase is paid and gets a signed receipt.</summary>
		public static bool NextPurchasePaid;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener, builder.products);
			Debug.Log("UnityPurchasing: initialising with " + builder.products.Count + " products");
			Later.After(0, () =>
			{
				// This never reports PurchasingUnavailable or AppNotKnown, which Unity IAP can
				// report when the store cannot be reached; only an empty product list fails here.
				if (builder.products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(store, store);
			});
		}
	}

	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static int transactions;
		readonly IStoreListener listener;

		public Store(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			products = new ProductCollection { all = definitions.Select((d, i) => new Product { definition = d, availableToPurchase = true, metadata = Metadata(d.id, i) }).ToArray() };
		}

		public ProductCollection products { get; }

		static ProductMetadata Metadata(string id, int index)
		{
			// Prices come from the product's position in the list, so the first is 0.99 and the
			// third 2.99, always in USD, while Unity IAP reads prices and currency from the store.
			decimal price = index + 0.99m;
			return new ProductMetadata { localizedPrice = price, localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture), localizedTitle = id, localizedDescription = "", isoCurrencyCode = "USD" };
		}

		public void InitiatePurchase(string productId)
		{
			var product = products.all.First(p => p.definition.id == productId);
			if (!UnityPurchasing.NextPurchasePaid)
			{
				Debug.Log("UnityPurchasing: " + productId + " not paid");
				Later.After(1, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
				return;
			}
			UnityPurchasing.NextPurchasePaid = false;
			product.transactionID = "stand-in." + ++transactions;
			product.receipt = CrossPlatformValidator.MakeReceipt(product.definition.storeSpecificId, product.transactionID);
			Debug.Log("UnityPurchasing: " + productId + " paid, transaction " + product.transactionID);
			Later.After(1, () => listener.ProcessPurchase(new PurchaseEventArgs(product)));
		}

		public T GetExtension<T>() where T : IStoreExtension => (T)(IStoreExtension)this;

		public void RestoreTransactions(Action<bool> callback) { Later.After(0, () => callback(true)); }

		/// <summary>
		/// The callback is never kept or called, while Unity IAP calls it when an Apple purchase is
		/// deferred for approval.
		/// </summary>
		public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
	}
}
