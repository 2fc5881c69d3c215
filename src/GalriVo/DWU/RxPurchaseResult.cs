/*
 * Holds a purchase outcome as a success flag plus a Unity IAP PurchaseFailureReason.
 */
using UnityEngine;
using UnityEngine.Purchasing;

namespace GalriVo.DWU
{
	public class RxPurchaseResult
	{

		public bool success;
		public UnityEngine.Purchasing.PurchaseFailureReason reason;
	}
}
