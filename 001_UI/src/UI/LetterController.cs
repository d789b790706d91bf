/*
 * Shows one gift's subject and message. When the player claims, it hands the gift to the claim
 * action together with a callback that closes this window.
 */
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using System;

namespace UI
{
    public class LetterController : WindowController {

        public TextMeshProUGUI SubjectLabel;
        public TextMeshProUGUI MessageLabel;
        public FXUIController ClaimParticle;

        protected Gift _gift;
        protected Action<Gift, Action> _claimAction;

        #region init
        /// <summary>
        /// Keeps the gift and the claim action for OnClaimGift; both labels are filled straight
        /// from the gift.
        /// </summary>
        public virtual void Init(Gift gift, Action<Gift, Action> claimAction)
        {
            _gift = gift;
            _claimAction = claimAction;
            SubjectLabel.text = gift.Subject;
            MessageLabel.text = gift.Message;
        }
        #endregion

        #region user responses
        /// <summary>
        /// Does nothing until Init has set a claim action. The sound and particle play only when
        /// ClaimParticle is assigned, and the window closes only when the claim action calls back.
        /// </summary>
        public void OnClaimGift()
        {
            if (_claimAction != null)
            {
                if (ClaimParticle != null)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
                    ClaimParticle.PlayParticle();
                }

                _claimAction(_gift, () =>
                {
                    Close();
                });
            }
        }
        #endregion
    }
}
