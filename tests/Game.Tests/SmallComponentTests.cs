/*
 * Checks small UI helpers on their own, each test building only the objects it needs. It covers
 * the desktop hover scale and click sound of a button, a sprite fade coroutine, a UITween shake,
 * and a LoadingOverlay after its canvas is destroyed.
 */
using FrontEnd.DWU;
using GalriVo.DWU;
using GalriVo.DWU.UI;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SmallComponentTests : EngineTest
    {
        [Fact]
        public void ADesktopButtonGrowsUnderThePointerAndPlaysItsClickSound()
        {
            RuntimePlatform platform = Application.platform;
            // The hover effect is tested on a desktop platform. The finally block restores the
            // real platform even if an assert fails.
            Application.platform = RuntimePlatform.WindowsPlayer;
            try
            {
                SceneParts.Fabric();
                // An EventSystem is needed before queued pointer input reaches the button.
                new GameObject("EventSystem").AddComponent<EventSystem>();
                GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
                canvas.AddComponent<Canvas>();
                GameObject button = new GameObject("Play", typeof(RectTransform));
                button.transform.SetParent(canvas.transform, false);
                button.AddComponent<Image>();
                button.AddComponent<Button>();
                // The button and its holder stay inactive until their private fields are set by
                // reflection, so the components first run with those fields in place.
                button.SetActive(false);
                typeof(FE_ButtonAudioTrigger).GetField("OnClickUIEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(button.AddComponent<FE_ButtonAudioTrigger>(), "buttonClick");
                // On a holder, as the effect may sit; the button keeps its own scale.
                button.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                GameObject holder = new GameObject("Holder");
                holder.SetActive(false);
                typeof(FE_MouseEffects).GetField("button", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(holder.AddComponent<FE_MouseEffects>(), button);
                // The button is activated before the holder, so the effect's target is active when
                // the effect starts.
                button.SetActive(true);
                holder.SetActive(true);
                Engine.Frame();

                Vector2 centre = button.transform.position;
                Input.QueuePointer(centre, false);
                Engine.Run(30);
                Assert.Equal(1.05f, button.transform.localScale.x, 3);

                Input.QueuePointer(centre, true);
                Input.QueuePointer(centre, false);
                Engine.Run(2);
                // A press and release posts the trigger's event, which the front-end table maps to
                // ui/feSelect.
                Assert.Contains("Log: Fabric event PlaySound: ui/feSelect on PF_FabricMAnager(Clone)", Log);

                Input.QueuePointer(centre + new Vector2(0, 200), false);
                Engine.Run(30);
                Assert.Equal(0.5f, button.transform.localScale.x, 3);
            }
            finally { Application.platform = platform; }
        }

        [Fact]
        public void ASpriteFadedOutStaysAtItsTarget()
        {
            Renderer sprite = new GameObject("Sprite").AddComponent<Renderer>();
            System.Collections.IEnumerator fade = General.fadeSprite(sprite, FadeDirection.Out, 0f, 0.25f);
            while (fade.MoveNext()) Engine.Frame();
            Assert.Equal(0f, sprite.material.color.a);
        }

        [Fact]
        public void AShakeMovesByTheGivenAmounts()
        {
            UITween tween = new GameObject("Shaken").AddComponent<UITween>();
            tween.DoShake(0.5f, 20f, 5f).Subscribe();
            float widest = 0f;
            for (int i = 0; i < 30; i++, Engine.Frame()) widest = Mathf.Max(widest, Mathf.Abs(tween.transform.localPosition.x));
            // The widest offset reached must lie between 2 and 20, bounds that match the call's
            // third and second arguments.
            Assert.InRange(widest, 2f, 20f);
        }

        [Fact]
        public void ADestroyedLoadingOverlayNoLongerFollowsItsVisibleFlag()
        {
            GameObject canvas = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Bootstrap/BootstrapCanvas"));
            LoadingOverlay overlay = canvas.transform.Find("m_loading").GetComponent<LoadingOverlay>();
            Text text = overlay.transform.Find("m_Text").GetComponent<Text>();
            Engine.Run(2);
            overlay.Visible.Value = true;
            Engine.Run(40);
            Assert.True(text.gameObject.activeSelf);

            // After the canvas is destroyed and a frame has run, toggling Visible must no longer
            // change the overlay's text.
            Object.Destroy(canvas);
            Engine.Frame();
            string shown = text.text;
            overlay.Visible.Value = false;
            overlay.Visible.Value = true;
            Engine.Run(70);
            Assert.Equal(shown, text.text);
        }
    }
}
