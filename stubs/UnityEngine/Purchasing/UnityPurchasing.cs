// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing: a plain store that lists the
// products of catalogue.json next to the program and answers its listener on the next frame.
// Every purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) unless a test has called
// UnityPurchasing.ApproveNextPurchase(); that one purchase reaches ProcessPurchase with a Google
// Play style receipt naming the product, with a purchase token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public enum AppStore { GooglePlay }

	public enum ProductType { Consumable }

	public enum InitializationFailureReason { NoProductsAvailable }

	public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable }

	public enum PurchaseProcessingResult { Pending = 1 }

	public interface IPurchasingModule { }

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance(AppStore store)
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal List<string> _ids = new List<string>();

		public static ConfigurationBuilder Instance(IPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			_ids.Add(id);
			return this;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString;
		public string localizedTitle;
		public decimal localizedPrice;
		public string isoCurrencyCode;
	}

	public class Product
	{
		internal string _id;
		public ProductMetadata metadata;
		/// <summary>
		/// Null until the product is bought.
		/// </summary>
		public string receipt;
	}

	public class ProductCollection
	{
		internal List<Product> _all = new List<Product>();

		public Product WithID(string id)
		{
			return _all.FirstOrDefault(p => p._id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public static class UnityPurchasing
	{
		private static bool _approveNext = false;

		/// <summary>
		/// For tests only: the next purchase is paid. Nothing else makes the store approve.
		/// </summary>
		public static void ApproveNextPurchase()
		{
			_approveNext = true;
		}

		/// <summary>
		/// Lists the builder's products that the store's catalogue has, with its prices.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			JObject catalogue = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
			Store store = new Store { _listener = listener };
			foreach (JToken p in catalogue["products"].Where(p => builder._ids.Contains((string)p["itemId"])))
			{
				decimal price = (decimal)p["price"];
				store.products._all.Add(new Product
				{
					_id = (string)p["itemId"],
					metadata = new ProductMetadata
					{
						localizedPriceString = (string)catalogue["store"]["symbol"] + price.ToString("0.00", CultureInfo.InvariantCulture),
						localizedTitle = (string)p["title"],
						localizedPrice = price,
						isoCurrencyCode = (string)catalogue["store"]["isoCurrencyCode"]
					}
				});
			}
			StoreRunner.NextFrame(() =>
			{
				if (store.products._all.Count == 0)
				{
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				}
				else
				{
					listener.OnInitialized(store, store);
				}
			});
		}

		private class Store : IStoreController, IExtensionProvider
		{
			internal IStoreListener _listener;

			public ProductCollection products { get; } = new ProductCollection();

			public void InitiatePurchase(string productId)
			{
				Product product = products.WithID(productId);
				bool paid = _approveNext;
				_approveNext = false;
				StoreRunner.NextFrame(() =>
				{
					if (product == null)
					{
						_listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
					}
					else if (!paid)
					{
						_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					}
					else
					{
						string token = Guid.NewGuid().ToString("N");
						JObject purchase = new JObject { ["orderId"] = "GPA." + token.Substring(0, 20), ["productId"] = productId, ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["purchaseState"] = 0, ["purchaseToken"] = token };
						JObject payload = new JObject { ["json"] = purchase.ToString(Newtonsoft.Json.Formatting.None), ["signature"] = "" };
						product.receipt = new JObject { ["Store"] = "GooglePlay", ["TransactionID"] = token, ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None) }.ToString(Newtonsoft.Json.Formatting.None);
						_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
					}
				});
			}
		}

		/// <summary>
		/// Gives the store's answers to the listener on the next frame.
		/// </summary>
		private class StoreRunner : MonoBehaviour
		{
			private static StoreRunner _runner;
			private List<Action> _answers = new List<Action>();

			internal static void NextFrame(Action answer)
			{
				if (!_runner)
				{
					GameObject go = new GameObject("UnityPurchasing");
					DontDestroyOnLoad(go);
					_runner = go.AddComponent<StoreRunner>();
				}
				_runner._answers.Add(answer);
			}

			void Update()
			{
				Action[] answers = _answers.ToArray();
				_answers.Clear();
				foreach (Action answer in answers)
				{
					answer();
				}
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class GooglePurchaseData
	{
		/// <summary>
		/// The purchase JSON the store signed, out of the receipt's payload.
		/// </summary>
		public string inAppPurchaseData;

		public GooglePurchaseData(string receipt)
		{
			JObject payload = JObject.Parse((string)JObject.Parse(receipt)["Payload"]);
			inAppPurchaseData = (string)payload["json"];
		}
	}
}
