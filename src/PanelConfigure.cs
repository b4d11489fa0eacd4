using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Skater and board chooser of one player in MenuPrepare; its buttons call MenuPrepare's
/// OnNext/Prev Skater/Board handlers, and MenuPrepare fills the labels and stat bars.
/// </summary>
public class PanelConfigure : MonoBehaviour
{
  public Text labelSkater;
  public Text labelBoard;
  public Button buttonBoardNext;
  public Button buttonBoardPrev;
  public Button buttonSkaterNext;
  public Button buttonSkaterPrev;
  public RectTransform barAccelerationFrame;
  public RectTransform barAccelerationFill;
  public RectTransform barOllieHeightFrame;
  public RectTransform barOllieHeightFill;
  public RectTransform barSpeedFrame;
  public RectTransform barSpeedFill;
  public RectTransform barGroundFrame;
  public RectTransform barGroundFill;
  public RectTransform barAirFrame;
  public RectTransform barAirFill;
}
