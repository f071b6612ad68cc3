/*
 * Bridges Unity IAP and brainCloud receipt checks for Google Play. Init registers the products and
 * starts Unity Purchasing, and OnInitialized fills in localized store metadata, keeps the
 * controller and reports the list. Purchase needs that controller and remembers the product.
 * ProcessPurchase then sends the receipt to brainCloud and reports either the remembered product
 * or a failure. Clear drops all callbacks and state.
 */
using BrainCloud;
using LORDAVIO.Cloud.API;
using LitJson;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace LORDAVIO.Cloud.API
{
	internal class IapEventHandler : IStoreListener
	{
		public System.Action <CloudResultIapProducts> onInitialized;
		public System.Action <CloudResult> onInitializedFailed;
		public System.Action <CloudResult> onPurchasedFailed;
		public System.Action <CloudIapProduct> onProcessPurchase;

		private CloudResultIapProducts _products = null;
		private CloudIapProduct _productPurchase = null;
		private IStoreController _controller = null;

		public void Init(CloudResultIapProducts products)
		{
			_products = products;
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(AppStore.GooglePlay));
			foreach(CloudIapProduct prod in _products.products)
			{
				builder.AddProduct(prod.storeId, ProductType.Consumable);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		public void Purchase(CloudIapProduct product)
		{
			// Until OnInitialized has stored a controller, the purchase is refused through
			// onPurchasedFailed instead of reaching the store.
			if (_controller == null)
			{
				if(onPurchasedFailed != null)
				{
					onPurchasedFailed(new CloudResult(1000000, "IAP not properly initialized (no valid controller"));
				}
				return;
			}

			// ProcessPurchase reports this remembered object, not the store event's product, so a
			// second Purchase before verification finishes replaces it.
			_productPurchase = product;
			_controller.InitiatePurchase(product.storeId);
		}

		public void Clear()
		{
			onInitialized = null;
			onInitializedFailed = null;
			onPurchasedFailed = null;
			onProcessPurchase = null;

			_products = null;
			_productPurchase = null;
			_controller = null;
		}

		public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
		{
			Debug.Log("OnInitialized");

			foreach(CloudIapProduct prod in _products.products)
			{
				Product p = controller.products.WithID(prod.productId);
				if (p != null)
				{
					prod.displayPrice = p.metadata.localizedPriceString;
					prod.title = p.metadata.localizedTitle;
					prod.price = p.metadata.localizedPrice;
					prod.currency = p.metadata.isoCurrencyCode;
				}
			}

			// Set only after metadata is copied, so Purchase stays refused until initialization
			// succeeds.
			_controller = controller;
			if (onInitialized != null)
			{
				onInitialized(_products);
			}

			Debug.Log("OnInitialized (completed)");
		}

		public void OnInitializeFailed (InitializationFailureReason error)
		{
			Debug.Log("OnInitializeFailed");
			
			if(onInitializedFailed != null)
			{
				onInitializedFailed(new CloudResult(-1, error.ToString()));
			}
		}

		public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
		{
			if(onPurchasedFailed != null)
			{
				onPurchasedFailed(new CloudResult(-1, p.ToString()));
			}
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			GooglePurchaseData googleReceipt = new GooglePurchaseData(e.purchasedProduct.receipt);
			// braincloud accepts "token" instead of "purchaseToken"
			googleReceipt.inAppPurchaseData = googleReceipt.inAppPurchaseData.Replace("purchaseToken", "token");

			// Verification is asynchronous, so both callbacks run after ProcessPurchase has
			// already returned.
			cxCloud.GetBC().AppStoreService.VerifyPurchase("googlePlay", googleReceipt.inAppPurchaseData,
				(string response, object cbObject) =>
				{
					bool verified = false;
						
					try
					{
						JsonData dataContainer = JsonMapper.ToObject(response);
						// A reply counts as verified only when its data object has a currency key;
						// any exception while parsing or indexing counts as failure.
						if(dataContainer.Count > 0)
						{
							JsonData data = dataContainer["data"];

							if (data.Keys.Contains("currency"))
							{
								verified = true;
							}
						}
					}
					catch(System.Exception)
					{
						verified = false;
					}

					if(verified)
					{
						if(onProcessPurchase != null)
						{
							onProcessPurchase(_productPurchase);
						}
					}
					else
					{
						if(onPurchasedFailed != null)
						{
							onPurchasedFailed(new CloudResult(1000000, "Failed to validate transaction"));
						}
					}
				},
				(int status, int reasonCode, string jsonError, object cbObject) =>
				{
					if(onPurchasedFailed != null)
					{
						// Server errors pass the reason code and raw JSON error text straight into
						// the CloudResult.
						onPurchasedFailed(new CloudResult(reasonCode, jsonError));
					}
				}
			);

			// Pending tells Unity IAP the transaction is not yet complete while brainCloud checks
			// it.
			return PurchaseProcessingResult.Pending;
		}
	}
}
