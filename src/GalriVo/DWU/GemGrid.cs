/*
 * Records a board cell position and finds what occupies that cell. The position changes only
 * through SetPosition. grid and main look up the board's objects at that position on every read,
 * so their results follow changes on the board.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalriVo.DWU
{
    public class GemGrid : MonoBehaviour
    {
        protected int _colIndex;
        protected int _rowIndex;

        public GameObject grid
        {
            get
            {
                // An object whose name starts with #GRID# is the cell object itself, so no board
                // lookup is needed.
                if (gameObject.name.IndexOf("#GRID#") == 0)
                {
                    return gameObject;
                }
                return GemBoard.GetInstance().GetGrid(colIndex, rowIndex);
            }
            private set
            {

            }
        }

        public GameObject main
        {
            get
            {
                List<GameObject> objs = GemBoard.GetInstance().GetObjs(colIndex, rowIndex);
                if (objs == null)
                {
                    return null;
                }
                GameObject gem = null;
                GameObject grid = null;
                GameObject boss = null;
                // Later objects of the same kind overwrite earlier ones, so the last match in the
                // list wins.
                foreach(GameObject obj in objs)
                {
                    if(obj.name.IndexOf("#GRID#") == 0)
                    {
                        grid = obj;
                    }
                    else if (obj.GetComponent<GemBase>() != null)
                    {
                        gem = obj;
                    }
                    else if (obj.GetComponent<GemBoss>() != null)
                    {
                        boss = obj;
                    }
                }

                // A boss comes before a gem. A gem carrying GemDummy resolves to its link, so a
                // cell covered by a placeholder reports the piece it stands for.
                if (boss != null)
                {
                    return boss;
                }
                else if (gem != null)
                {
                    var dummy = gem.GetComponent<GemDummy> ();
                    if (dummy != null) {
                        return dummy.link;
                    }
                    return gem;
                }

                // Cells holding only a grid object, or only unrecognised objects, have no main
                // piece.
                return null;
            }
            private set
            {

            }
        }

        public int colIndex
        {
            get
            {
                return _colIndex; 
            }
            private set
            {

            }
        }

        public int rowIndex
        {
            get
            {
                return _rowIndex;
            }
            private set
            {

            }
        }
        public void SetPosition(int colIndex, int rowIndex)
        {
            _colIndex = colIndex;
            _rowIndex = rowIndex;
        }
    }
}
