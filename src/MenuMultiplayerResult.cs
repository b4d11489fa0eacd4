/*
 * Shows the local and opponent scores when the menu opens and names the winner, or a draw when the
 * scores are equal.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * handle all menu logic here
 */
public class MenuMultiplayerResult : Menu {

    public Text labelLocalScore;
    public Text labelOpponentName;
    public Text labelOpponentScore;
    public Text labelResult;

    public override void Awake() {
        base.Awake();
    }

    public override void OnMenuOpen() {
        base.OnMenuOpen();

        ShowResult();
    }

    void ShowResult() {
        // Both scores come from the network manager's players, so localPlayer and opponentPlayer
        // must be set when the menu opens; the higher score wins.
        int localScore = GameEngineSingleton<NetworkManager>.Instance.localPlayer.score.Value;
        labelLocalScore.text = localScore.ToString();

        int opponentScore = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.score.Value;
        labelOpponentName.text = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.name + ":";
        labelOpponentScore.text = opponentScore.ToString();

        if (opponentScore > localScore) {
            labelResult.text = GameEngineSingleton<NetworkManager>.Instance.opponentPlayer.name + " wins!";
        }

        else if (opponentScore < localScore) {
            labelResult.text = "You win!";
        }

        else {
            labelResult.text = "Draw game!";
        }
    }
}
