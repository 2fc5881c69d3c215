using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;

namespace GalriVo.DWU
{
	/// <summary>
	/// The store front: buys the story packs' non-consumable products through Unity IAP and keeps, per
	/// IAP code, how far the pack's DLC has come (bought, downloading, downloaded). Only the store's
	/// receipt makes a product count as bought; the DLC state is kept in memory and rebuilt from the
	/// store and Main's DLC check on each start.
	/// </summary>
	public class Purchaser : MonoBehaviour, IStoreListener
	{
		public enum DLCState
		{
			NotPurchased,
			Purchased,
			Downloading,
			Downloaded,
		}

		public static Purchaser Instance { get; private set; }

		/// <summary>
		/// Raised for purchases started by BuyNonConsumable, not for restored ones.
		/// </summary>
		public static event Action PurchaseSuccessEvent;
		public static event Action<PurchaseFailureReason> PurchaseFailedEvent;

		IStoreController m_StoreController;
		IExtensionProvider m_StoreExtensions;
		Dictionary<string, DLCState> m_DLCStatus = new Dictionary<string, DLCState>();
		AsyncSubject<Purchaser> m_Ready = new AsyncSubject<Purchaser>();
		Action<RxPurchaseResult> m_PendingPurchase;

		/// <summary>
		/// Creates the persistent store object once and asks the store for every defined pack's IAP
		/// code, so StoryPackManager must be loaded first. Emits when the store has answered, whether
		/// or not it could start.
		/// </summary>
		public static IObservable<Purchaser> CreateGameObject(string name)
		{
			if (Instance == null)
			{
				GameObject go = new GameObject(name);
				DontDestroyOnLoad(go);
				Instance = go.AddComponent<Purchaser>();
				Instance.InitializePurchasing();
			}
			return Instance.m_Ready.AsObservable();
		}

		void InitializePurchasing()
		{
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (string pack in StoryPackManager.GetAllDefinedPackNames())
			{
				string iapCode = StoryPackManager.GetIAPCodeForPack(pack);
				if (!string.IsNullOrEmpty(iapCode))
				{
					builder.AddProduct(iapCode, ProductType.NonConsumable);
				}
			}
			UnityPurchasing.Initialize(this, builder);
		}

		bool IsInitialized()
		{
			return m_StoreController != null && m_StoreExtensions != null;
		}

		Product GetProduct(string iapCode)
		{
			return IsInitialized() ? m_StoreController.products.WithID(iapCode) : null;
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			m_StoreController = controller;
			m_StoreExtensions = extensions;
			foreach (Product product in controller.products.all)
			{
				SetPurchaseDLCStatus(product.definition.id, product.hasReceipt ? DLCState.Purchased : DLCState.NotPurchased);
			}
			// Owned packs take the DLC status found by Main's check.
			Main.UpdatePurchaseRestoreDLCStatus();

			m_Ready.OnNext(this);
			m_Ready.OnCompleted();
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log("Purchaser.OnInitializeFailed:" + error);
			m_Ready.OnNext(this);
			m_Ready.OnCompleted();
		}

		/// <summary>
		/// The game's own bookkeeping for the code; NotPurchased when it has none. It does not ask the
		/// store: IsPurchased does.
		/// </summary>
		public DLCState GetPurchaseDLCStatus(string iapCode)
		{
			DLCState state;
			return m_DLCStatus.TryGetValue(iapCode, out state) ? state : DLCState.NotPurchased;
		}

		public void SetPurchaseDLCStatus(string iapCode, DLCState state)
		{
			m_DLCStatus[iapCode] = state;
		}

		/// <summary>
		/// NotPurchased unless the store holds a receipt for the code; then the DLC state, at least
		/// Purchased.
		/// </summary>
		public DLCState IsPurchased(string iapCode)
		{
			Product product = GetProduct(iapCode);
			if (product == null || !product.hasReceipt)
			{
				return DLCState.NotPurchased;
			}
			DLCState state = GetPurchaseDLCStatus(iapCode);
			return state == DLCState.NotPurchased ? DLCState.Purchased : state;
		}

		/// <summary>
		/// Empty when the store has no price for the code.
		/// </summary>
		public string GetProductLocalizedPriceWithID(string iapCode)
		{
			Product product = GetProduct(iapCode);
			return product != null ? product.metadata.localizedPriceString : string.Empty;
		}

		/// <summary>
		/// The store's receipt for the code, or empty when it is not bought.
		/// </summary>
		public string GetPurchaseDLCReceipt(string iapCode)
		{
			Product product = GetProduct(iapCode);
			return product != null && product.hasReceipt ? product.receipt : string.Empty;
		}

		/// <summary>
		/// The result arrives through PurchaseSuccessEvent or PurchaseFailedEvent.
		/// </summary>
		public void BuyNonConsumable(string iapCode)
		{
			Buy(iapCode, result =>
			{
				if (result.success)
				{
					if (PurchaseSuccessEvent != null)
					{
						PurchaseSuccessEvent();
					}
				}
				else if (PurchaseFailedEvent != null)
				{
					PurchaseFailedEvent(result.reason);
				}
			});
		}

		/// <summary>
		/// Emits the one result of this purchase, then completes; the static events are not raised.
		/// </summary>
		public IObservable<RxPurchaseResult> RxBuyNonConsumable(string iapCode)
		{
			return Observable.Create<RxPurchaseResult>(observer =>
			{
				Buy(iapCode, result =>
				{
					observer.OnNext(result);
					observer.OnCompleted();
				});
				return Disposable.Empty;
			});
		}

		void Buy(string iapCode, Action<RxPurchaseResult> onResult)
		{
			Product product = GetProduct(iapCode);
			if (!IsInitialized() || product == null || !product.availableToPurchase)
			{
				Debug.Log("Purchaser.Buy -- not purchasing:" + iapCode);
				onResult(new RxPurchaseResult { success = false, reason = IsInitialized() ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable });
				return;
			}
			m_PendingPurchase = onResult;
			m_StoreController.InitiatePurchase(product);
		}

		void AnswerPurchase(RxPurchaseResult result)
		{
			var onResult = m_PendingPurchase;
			m_PendingPurchase = null;
			if (onResult != null)
			{
				onResult(result);
			}
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			string iapCode = args.purchasedProduct.definition.id;
			Debug.Log("Purchaser.ProcessPurchase:" + iapCode);
			// A restore must not set back a pack that is already downloading or downloaded.
			if (GetPurchaseDLCStatus(iapCode) == DLCState.NotPurchased)
			{
				SetPurchaseDLCStatus(iapCode, DLCState.Purchased);
			}
			AnswerPurchase(new RxPurchaseResult { success = true });
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Debug.Log("Purchaser.OnPurchaseFailed:" + product.definition.id + " reason:" + reason);
			AnswerPurchase(new RxPurchaseResult { success = false, reason = reason });
		}

		/// <summary>
		/// Asks the store to replay the purchases it holds, then gives owned packs their DLC status.
		/// </summary>
		public void ReSotre()
		{
			if (!IsInitialized())
			{
				Debug.Log("Purchaser.ReSotre -- store not initialized");
				return;
			}
			m_StoreExtensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
			{
				Debug.Log("Purchaser.ReSotre -- result:" + result);
				Main.UpdatePurchaseRestoreDLCStatus();
			});
		}
	}
}
