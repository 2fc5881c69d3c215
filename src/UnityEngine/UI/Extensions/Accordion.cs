/*
 * Holds the accordion group's settings: whether items switch instantly or tween, and how long a
 * tween lasts, defaulting to 0.3. RequireComponent makes Unity add the vertical layout, size
 * fitter and toggle group this object needs.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    public class Accordion : MonoBehaviour
    {
        public enum Transition
        {
            Instant,
            Tween
        }

        [SerializeField]
        private Transition m_Transition;

        [SerializeField]
        private float m_TransitionDuration = 0.3f;

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public float transitionDuration { get { return m_TransitionDuration; } set { m_TransitionDuration = value; } }
    }
}
