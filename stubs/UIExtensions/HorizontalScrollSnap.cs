// Stand-in for Unity UI Extensions' HorizontalScrollSnap: pages are the children of the ScrollRect's content (or of
// this object when there is none); it keeps the current page and reports each change. Nothing scrolls on screen.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable] public class SelectionPageChangedEvent : UnityEvent<int> { }

        public GameObject PrevButton;
        public GameObject NextButton;
        /// <summary>Raised with the new page whenever the current page changes.</summary>
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        int m_StartingScreen, m_CurrentPage;

        Transform Container
        {
            get
            {
                ScrollRect scroll = GetComponent<ScrollRect>();
                return scroll != null && scroll.content != null ? scroll.content : transform;
            }
        }

        public GameObject[] ChildObjects { get { return Container.Cast<Transform>().Select(t => t.gameObject).ToArray(); } }
        public int CurrentPage { get { return m_CurrentPage; } }

        /// <summary>The page to show; setting it goes to that page.</summary>
        public int StartingScreen
        {
            get { return m_StartingScreen; }
            set { m_StartingScreen = value; GoToScreen(value); }
        }

        public void NextScreen() { GoToScreen(m_CurrentPage + 1); }
        public void PreviousScreen() { GoToScreen(m_CurrentPage - 1); }

        void GoToScreen(int page)
        {
            page = Mathf.Clamp(page, 0, Mathf.Max(0, Container.childCount - 1));
            if (page == m_CurrentPage) return;
            m_CurrentPage = page;
            OnSelectionPageChangedEvent.Invoke(page);
        }

        public void AddChild(GameObject go) { go.transform.SetParent(Container, false); }

        /// <summary>Takes every page out (they are not destroyed) and goes back to the first page.</summary>
        public void RemoveAllChildren(out GameObject[] childrenRemoved)
        {
            childrenRemoved = ChildObjects;
            foreach (GameObject go in childrenRemoved) go.transform.SetParent(null, false);
            m_CurrentPage = 0;
        }
    }
}
