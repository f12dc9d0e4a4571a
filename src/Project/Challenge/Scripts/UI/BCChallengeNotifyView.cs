/*
 * Popup that takes the player into a challenge or tournament. SetData records the id and type, and
 * OnClickEnter picks one of three paths: enter a tournament, leave the current tournament battle
 * and then enter a challenge, or enter a challenge directly. Each path first initialises the
 * matching controller through Enter. In its callback, a battle that is still running is closed
 * through GameBattleData.QuitBattle before the views are reset and the enter command is sent. When
 * that quit hook is missing, an error message is shown and nothing is entered.
 */
using Studio.BC;
using UnityEngine;
using UnityEngine.UI;

public class BCChallengeNotifyView : BaseView
{
    private int _challengeId;
    /// <summary>
    /// A positive value sends OnClickEnter down the tournament path.
    /// </summary>
    private int _tournamentType;
    
    public void OnClickClose()
    {
        BCViewHelper.Api.PopupNotify.Hide("ChallengeNotifyView", false, false);
    }

    public override void OnBackFunction()
    {
        base.OnBackFunction();
        OnClickClose();
    }

    public void SetData(int challengeId,  int type = 0)
    {
        _challengeId = challengeId;
        // The type is overwritten only when positive, so a later call with the default 0 keeps the
        // previous tournament type.
        if(type > 0) { _tournamentType = type; }

        // In tournament state, the join is recorded at once and the join button is switched to
        // Joined.
        if (BCConfig.Api.TournamentGameState() && BCTournamentController.Api != null)
        {
            BCTournamentController.Api.SetJoinTournament(_challengeId, _tournamentType);
            if (BCTournamentController.Api.TournamentViewController != null)
            {
                BCTournamentController.Api.TournamentViewController.ChangeJoinButtonState(EnumTournamentJoinType.Joined);
            }
        }
    }

    public void OnClickEnter()
    {
        if (_tournamentType > 0)
        {
            // In demo state the demo battle is hidden before entering.
            if (BCConfig.Api.DemoGameState())
            {
                BCViewHelper.Api.ShowBattleDemo(false, null, "Central");
            }
            BCTournamentController.Api.Enter(() =>
            {
                BCViewHelper.Api.ShowLoading();
                if (BCBattleController.Api != null)
                {
                    if (BCConfig.Api.GameBattleData.QuitBattle != null)
                    {
                        BCConfig.Api.GameBattleData.QuitBattle(() =>
                        {
                            BCViewHelper.Api.Reset();
                            BCTournamentController.Api.CmdEnterTournament(_challengeId, _tournamentType);
                        });
                    }
                    else
                    {
                        BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                    }
                }
                else
                {
                    BCViewHelper.Api.Reset();
                    BCTournamentController.Api.CmdEnterTournament(_challengeId, _tournamentType);
                }
            });
        }
        else
        {
            if (BCConfig.Api.TournamentGameState())
            {
                // The tournament battle is quit first, and the challenge session is entered only
                // in its callback.
                BCTournamentController.Api.QuitBattleTournament(() =>
                {
                    BCChallengeController.Api.Enter(() =>
                    {
                        BCViewHelper.Api.ShowLoading();
                        if (BCBattleController.Api != null)
                        {
                            if (BCConfig.Api.GameBattleData.QuitBattle != null)
                            {
                                BCConfig.Api.GameBattleData.QuitBattle(() =>
                                {
                                    BCViewHelper.Api.Reset();
                                    BCChallengeController.Api.CmdEnterChallenge(_challengeId);
                                });
                            }
                            else
                            {
                                BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                            }
                        }
                        else
                        {
                            BCViewHelper.Api.Reset();
                            BCChallengeController.Api.CmdEnterChallenge(_challengeId);
                        }
                    });
                });
            }
            else
            {
                if (BCConfig.Api.DemoGameState())
                {
                    BCViewHelper.Api.ShowBattleDemo(false, null, "Central");
                }
                
                BCChallengeController.Api.Enter(() =>
                {
                    BCViewHelper.Api.ShowLoading();
                    if (BCBattleController.Api != null)
                    {
                        if (BCConfig.Api.GameBattleData.QuitBattle != null)
                        {
                            BCConfig.Api.GameBattleData.QuitBattle(() =>
                            {
                                BCViewHelper.Api.Reset();
                                BCChallengeController.Api.CmdEnterChallenge(_challengeId);
                            });
                        }
                        else
                        {
                            BCViewHelper.Api.ShowMessageBox(LanguageManager.api.GetKey("ID_SERVICE_GET_INFO_ERROR"));
                        }
                    }
                    else
                    {
                        BCViewHelper.Api.Reset();
                        BCChallengeController.Api.CmdEnterChallenge(_challengeId);
                    }
                });
            }
        }
    }
}
