/*
 * Redeems a coupon code. The Claim button cancels any validation in progress and starts CValidate.
 * CValidate refuses codes already recorded in personal data, runs the CouponValidator behind a
 * cancelable Waiting message, then grants the reward by type, records the code and saves. A failed
 * validation shows the validator's Info and Detail. The outcome of every validation is logged as a
 * Claim event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using Text = UnityEngine.UI.Text;
using Button = UnityEngine.UI.Button;
using InputField = UnityEngine.UI.InputField;

using System.Collections;

/// <summary>
/// Window for claiming coupon codes in the free reward system
/// </summary>
internal class ClaimCouponWindow : ORWindow
{
    protected override void Awake()
    {
        base.Awake();
        this.GetContent<Button>("ClaimButton").onClick.AddListener(ValidateCoupon);

        this.validator = this.GetContent<CouponValidator>("CouponField");
        // Ending an edit in the coupon field calls UIManager.TryImmersive.
        this.validator.AddOnEndEditListener(x => UIManager.TryImmersive());
    }

    private void ValidateCoupon()
    {
        Cancel();
        // Started by name so Cancel can stop it, because Unity's StopCoroutine(string) stops only
        // coroutines started with a string.
        StartCoroutine("CValidate");
    }

    private void Cancel()
    {
        // Stops both the coroutine and the validator's request, but only while a validation is
        // running.
        if (this.validator.Validating)
        {
            StopCoroutine("CValidate");
            this.validator.Cancel();
        }
    }

    private IEnumerator CValidate()
    {
        PersonalManager personalManager = PersonalManager.Instance;
        var code = this.validator.CodeString;

        // Codes already claimed are refused locally before any request is sent.
        if (PersonalManager.Instance.IsCodeHasBeenClaimed(code))
        {
            UIManager.ShowMessage("Code Expired", "You have already claimed this code before.", this.Close);
            yield break;
        }

        validator.Validate();

        // Cancelling this message stops CValidate, so nothing below it runs.
        UIManager.ShowMessage("Waiting...", Cancel);

        while (validator.Validating)
        {
            yield return null;
        }

        UIManager.HidePopup();

        var response = validator.Response;

        if (response.Success)
        {
            var rewardCount = response.RewardCount;

            // A positive count grants that many of the response's item type. A type outside the
            // switch grants nothing but still records the code. A count of 0 or less takes the
            // fixed bundle below instead.
            if (rewardCount > 0)
            {
                // If code is not dummy one give reward/benefit
                var rewardType = response.RewardType;
                switch (rewardType)
                {
                    case ItemType.Coin:
                        personalManager.AddCoin(rewardCount);
                        break;
                    case ItemType.Crystal:
                        personalManager.AddCrystal(rewardCount);
                        break;
                    case ItemType.Energy:
                        personalManager.AddEnergy(rewardCount);
                        // Energy is added both to personal data and to EnergyManager.
                        EnergyManager.IncrementEnergy(rewardCount);
                        break;
                }
                // Example: 3 Energy reads "Energies", 3 of another type appends "s" to its item
                // name, and a count of 1 keeps the name unchanged.
                var itemName = (rewardType == ItemType.Energy && rewardCount > 1)
                    ? "Energies"
                    : UIManager.GetItemName(rewardType) + (rewardCount > 1 ? "s" : "");

                personalManager.AddClaimedCode(code);
                personalManager.Save();
                UIManager.ShowMessage("Code Redeemed", "Congratulations!\nYou get " + rewardCount + " " + itemName + " for FREE!!", Close);
            }
            else
            {
                // Dummy code
                personalManager.AddCoin(10);
                personalManager.AddCrystal(1000);
                personalManager.AddClaimedCode(code);
                personalManager.Save();
                UIManager.ShowMessage("Code Redeemed", "Congratulations!\nYou get 1000 Crystals and 10 Coins for FREE!!", Close);
            }
            ObvoTo.GoogleSDK.GA.LogEvent("Claim", "Success", 1);
        }
        else
        {
            // A failed code is never recorded, so it can be entered again.
            UIManager.ShowMessage(validator.Info, validator.Detail, Close);
            ObvoTo.GoogleSDK.GA.LogEvent("Claim", "Failed", 0);
        }
    }
    /* Variables */
    CouponValidator validator;
}
