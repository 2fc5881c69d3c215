/*
 * Lets the right, left and return keys drive the story pack carousel. Right and left page the
 * sibling HorizontalScrollSnap, and return opens the cover for the current page through
 * FE_Manager. Key input is ignored while a cover is open or a move is running, and each
 * subscription ends when this object is destroyed.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI.Extensions;
using SRSound = GalriVo.DWU.Sound;

namespace FrontEnd.DWU
{
	public class FE_StoryPacks : MonoBehaviour
	{
		void Start ()
		{
			Observable.EveryUpdate().TakeUntilDestroy(gameObject).Where(_ => !FE_Manager.instance.CoverOpened && !FE_Manager.instance.MoveInProgress)
				.DistinctUntilChanged()
				.Where(_ => Input.GetKeyDown(KeyCode.RightArrow)).Subscribe(_ =>
				{
					handleNextPack();
				});

			Observable.EveryUpdate().TakeUntilDestroy(gameObject).Where(_ => !FE_Manager.instance.CoverOpened && !FE_Manager.instance.MoveInProgress)
				.DistinctUntilChanged()
				.Where(_ => Input.GetKeyDown(KeyCode.LeftArrow)).Subscribe(_ =>
				{
					handlePrevPack();
				});

			Observable.EveryUpdate().TakeUntilDestroy(gameObject).Where(_ => !FE_Manager.instance.CoverOpened && !FE_Manager.instance.MoveInProgress)
				.DistinctUntilChanged()
				.Where(_ => Input.GetKeyDown(KeyCode.Return)).Subscribe(_ =>
				{
					handleSelectPack();
				});
		}

		void Update ()
		{

		}

		public void handleNextPack()
		{
			GetComponent<HorizontalScrollSnap>().NextScreen();
		}

		public void handlePrevPack()
		{
			GetComponent<HorizontalScrollSnap>().PreviousScreen();
		}

		private void handleSelectPack()
		{
			// CurrentPage is the snap's page index, so openCover receives the index of the page
			// the snap is showing.
			FE_Manager.instance.openCover(GetComponent<HorizontalScrollSnap>().CurrentPage);
		}

		private void handleClosePack()
		{
			FE_Manager.instance.closeCover();
		}
	}
}
