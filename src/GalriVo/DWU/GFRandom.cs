/*
 * Fills empty board cells by moving movable gems into empty neighbouring cells, and optionally by
 * taking random gems into empty cells of row 0. Moves are tried in five directions: next row
 * straight, next row diagonally left and right, then sideways left and right. After any move in
 * the other directions, the straight moves are tried again. Positions are set first; then the
 * moved gems animate together and Fill calls itself until a pass moves nothing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UniRx;

namespace GalriVo.DWU
{
public class GFRandom : MonoBehaviour, IGameAttributeInterface, IGemBoardFillInterface {

  IObservable<Unit> IGameAttributeInterface.Init(AttributeConfig attribute) {
    return Observable.ReturnUnit();
  }

  IObservable<bool> IGemBoardFillInterface.FillGems() {
    return Fill();
  }

  /// <summary>
  /// Emits true when the first pass moved a gem and false otherwise. With createRandomGem false, no
  /// random gems are added and sideways moves are skipped.
  /// </summary>
  public static IObservable<bool> Fill(bool createRandomGem = true) {
    return Observable.ReturnUnit().SelectMany(u => {
      var gemBoard = GemBoard.GetInstance();
      var movedGems = new Dictionary<GameObject, GameObject>();
      // Cells claimed by straight moves, keyed as "col#row". Other directions may not move gems
      // into them during this pass.
      var reservedPositions = new Dictionary<string, bool>();
      // ***** order fix
      // 1: current sub row
      // 2: sub-left-down
      // 3: sub-right-down
      // 4: fixed-down
      int state = 1;
      // Moves made since the current state began.
      int counter = 0;
      while (true) {
        var dropX = 0;
        var dropY = 1;
        switch (state) {
        case 1:
          dropX = 0;
          dropY = 1;
          break;

        case 2:
          dropX = -1;
          dropY = 1;
          break;

        case 3:
          dropX = 1;
          dropY = 1;
          break;

        case 4:
          dropX = -1;
          dropY = 0;
          break;

        case 5:
          dropX = 1;
          dropY = 0;
          break;
        }

        // Scans from the last row toward row 0 and left to right within a row. The gem at
        // (col,row) moves to (col+dropX,row+dropY) when that cell is empty.
        while (true) {
          var drops = 0;
          int col = -1;
          int row = gemBoard.numRows - 1;
          while (true) {
            col += 1;
            if (col >= gemBoard.numCols) {
              row -= 1;
              col = 0;
            }
            if (row < 0) {
              break;
            }
            if (!createRandomGem && dropY == 0) continue;
            var fromCol = col + dropX;
            var fromRow = row + dropY;
            if (fromCol < 0 || fromCol >= gemBoard.numCols || fromRow < 0 || fromRow >= gemBoard.numRows) {
              continue;
            }
            var position = fromCol + "#" + fromRow;
            if (reservedPositions.ContainsKey(position)) {
              continue;
            }
            var gem = gemBoard.GetGem(col, row);
            // An empty row-0 cell takes a random gem created with row -1, and that gem moves into
            // the empty cell itself.
            if (state == 1 && gem == null && row == 0 && createRandomGem) {
              gem = gemBoard.TakeRandomGem(col, -1);
              gem.AddComponent<GemBlockDisabler>().Init();
              fromCol = col;
              fromRow = row;
            }
            if (gem == null) {
              continue;
            }
            // Each gem moves at most once per call, since movedGems holds every gem already
            // moved.
            if (movedGems.ContainsKey(gem)) {
              continue;
            }
            if (gem.GetComponent<GemBase>().block || gem.GetComponent<GemDontFall>() != null) {
              continue;
            }
            var previous = gemBoard.GetGem(fromCol, fromRow);
            // Without refill, a diagonal move into an empty cell goes ahead only if that column
            // holds a gem at or above the target row. Otherwise previous is set to the gem, which
            // cancels the move.
            if (dropX != 0 && !createRandomGem && previous == null) {
              var sameColValid = false;
              // check same column before previous row
              for (int i = fromRow; i >= 0; i--) {
                if (gemBoard.GetGem(fromCol, i) != null) {
                  sameColValid = true;
                  break;
                }
              }
              if (!sameColValid) {
                previous = gem;
              }
            } else if (previous == null && dropY == 0) {
              // Walks the row against dropX from the gem. The move is allowed only if a movable
              // gem sits at row-1 above or to the left of a walked cell before an empty, blocked
              // or non-falling cell is met.
              var validPreviousRow = false;
              int c = col;
              int r = row;
              while (true) {
                // check out of range
                if (c < 0 || c >= gemBoard.numCols) {
                  break;
                }
                GameObject check = gemBoard.GetGem(c, r);
                // if current position is blank, skip it.
                if (check == null || check.GetComponent<GemBase>().block || check.GetComponent<GemDontFall>() != null) {
                  validPreviousRow = false;
                  break;
                }
                // check this row is pure.
                GameObject above = gemBoard.GetGem(c, r-1);
                if (above != null && !above.GetComponent<GemBase>().block && above.GetComponent<GemDontFall>() == null) {
                  validPreviousRow = true;
                  break;
                }
                GameObject aboveLeft = gemBoard.GetGem(c - 1, r - 1);
                if (aboveLeft != null && !aboveLeft.GetComponent<GemBase>().block && aboveLeft.GetComponent<GemDontFall>() == null) {
                  validPreviousRow = true;
                  break;
                }
                // back to previous column
                c -= dropX;
              }
              if (!validPreviousRow) {
                previous = gem;
              }
            }
            if (previous == null) {
              GemBoard.GetInstance().SetObjPosition(gem, fromCol, fromRow);
              movedGems[gem] = gem;
              drops++;
              // Reserves the empty cells beyond the destination. On a four-row board, a gem moving
              // from (2,1) to (2,2) with (2,3) empty reserves "2#3".
              if (state == 1) {
                fromRow++;
                position = fromCol + "#" + fromRow;
                while (true) {
                  // search blank position to foced-fill-up
                  if (fromRow >= gemBoard.numRows) {
                    break;
                  }
                  previous = gemBoard.GetGem(fromCol, fromRow);
                  if (previous != null) {
                    break;
                  }
                  position = fromCol + "#" + fromRow;
                  if (!reservedPositions.ContainsKey(position)) {
                    reservedPositions[position] = true;
                  }
                  fromRow++;
                }
              }
            }
            // ONLY first row, and fill-up will be speedup
            if (state != 1 && drops > 0) {
              // break loop for re-start state-1
              break;
            }
          }
          // State 1 repeats whole scans until one moves nothing. Other states stop after their
          // first move.
          if (drops == 0) {
            break;
          } else {
            // 待命 drop left
            counter = counter + drops;
            if (state != 1 && drops > 0) {
              break;
            }
          }
        }

        // 待命 drop left
        if (state != 1 && counter > 0) {
          // Any move in states 2 to 5 restarts from straight moves.
          state = 1;
        } else {
          // A state that moves nothing hands over to the next, and an idle state 5 ends the pass.
          if (state == 5) break;
          // 換例
          state++;
          counter = 0;
        }
      }
      // Each gem moves at most once per call, so the recursion continues the moves with fresh
      // records. It stops when a pass leaves this list empty.
      var allObservable = new List<IObservable<bool>>();
      foreach (var movedGem in movedGems) {
        allObservable.Add(
          movedGem.Key.GetComponent<GemMovement>().MoveBackAsObservable(0.1f).SelectMany(_ => {
          return Observable.Return(true);
        }));
      }
      return Observable.WhenAll(allObservable).SelectMany(fills => {
        if (fills.Length == 0) {
          return Observable.Return(false);
        } else {
          return Fill(createRandomGem).Select(_ => { return true; });
        }
      });
    });
  }
}

}
