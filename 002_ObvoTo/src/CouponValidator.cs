/*
 * Redeems a coupon code typed into the attached InputField by posting it to a server and checking
 * the reply locally. Validate cancels any running check and starts a coroutine. Validating is true
 * while the coroutine runs, and when it ends, Response, Info and Detail hold the outcome.
 * CheckResponse reads a reply of seven or more characters as a two-digit shift, then a shifted
 * code, then a reward count, and matches it against successCodes. Shorter replies are treated as
 * status values.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(InputField))]
class CouponValidator : MonoBehaviour {
    private InputField field;

    private bool validating;
    public bool Validating {
        get { return validating; }
    }

    private CouponResponse response;
    public CouponResponse Response {
        get { return response; }
    }

    private string info;
    public string Info {
        get { return info; }
    }

    private string detail;
    public string Detail {
        get { return detail; }
    }

    /// <summary>
    /// Parallel to rewardTypes: a match on successCodes[i] grants rewardTypes[i].
    /// </summary>
    private readonly string[] successCodes = new string[] {
        "clavk", "ozkfm", "pgiwj", "nxfpt"
    };

    private readonly ItemType[] rewardTypes = new ItemType[] {
        ItemType.Crystal, ItemType.Coin, ItemType.Crystal, ItemType.Energy
    };

    public string CodeString {
        get {
            return this.field.text;
        }
    }

    private void Awake() {
        field = GetComponent<InputField>();
    }

    /// <summary>
    /// Clears the field each time the object is enabled.
    /// </summary>
    private void OnEnable() {
        field.text = string.Empty;
    }

    public void Validate() {
        // Stopping the earlier coroutine first means only the latest request writes the results.
        Cancel();
        StartCoroutine(CValidateInput(CodeString));
    }

    public void Cancel() {
        // Resets Info and Validating only. Response and Detail keep their last values until the
        // next request overwrites them.
        StopAllCoroutines();
        info = string.Empty;
        validating = false;
    }

    public void AddOnEndEditListener(UnityAction<string> listener) {
        // Looks up the field here too, so this works even when called before Awake.
        if (field == null) {
            field = GetComponent<InputField>();
        }
        field.onEndEdit.AddListener(listener);
    }

    private IEnumerator CValidateInput(string text) {
        validating = true;
        // A default CouponResponse has Success false, so any path below that skips CheckResponse
        // reports failure.
        response = new CouponResponse();

        WWWForm form = new WWWForm();
        form.AddField("coupon", text);
        WWW post = new WWW("http://coupon-server.example/coupon/oss.php", form);
        yield return post;

        if (string.IsNullOrEmpty(post.error)) {
            string responseStr = post.text;
            // Replies of seven or more characters carry a code; shorter ones are status values. A
            // short reply other than "0" or "-1" leaves Info empty and Detail unchanged.
            if (responseStr.Length >= 7) {
                response = CheckResponse(responseStr);
                if (response.Success) {
                    info = "Code Redeemed";
                    detail = "Code redeemed successfully!";
                } else {
                    info = "Code Invalid";
                    detail = "The code is not available.";
                }
            } else if (responseStr.Equals("0")) {
                info = "Can't connect";
                detail = "Can't connect to the server.";
            } else if (responseStr.Equals("-1")) {
                info = "Code Invalid";
                detail = "The code is not available.";
            }
        } else {
            info = "Can't connect";
            detail = "Please check your internet connection.";
        }
        validating = false;
    }

    private CouponResponse CheckResponse(string responseStr) {
        Debug.Log(responseStr);

        int num;
        // The first two characters give the shift. Each expected letter is 'a' + (letter - 'a' +
        // shift) mod 26, so with shift 3 the letter 'y' must appear as 'b', because (24 + 3) mod
        // 26 = 1.
        if (int.TryParse(responseStr.Substring(0, 2), out num)) {
            string str = responseStr.Substring(2);
            for (int i = 0; i < successCodes.Length; ++i) {
                bool err = false;
                string code = successCodes[i];
                for (int j = 0; j < code.Length; ++j) {
                    char c = (char)('a' + (code[j] - 'a' + num) % 26);
                    if (str[j] != c) {
                        err = true;
                        break;
                    }
                }
                if (!err) {
                    int rewardCount;
                    // The characters after the matched code are the reward count. For the first
                    // code a non-numeric tail still succeeds, with a count of 0, because TryParse
                    // sets it to 0 on failure. For any other code a bad tail ends the search with
                    // a failed response.
                    if (int.TryParse(str.Substring(code.Length), out rewardCount) || i == 0) {
                        return new CouponResponse(rewardTypes[i], rewardCount);
                    } else {
                        break;
                    }
                }
            }
        }
        return new CouponResponse();
    }

    /// <summary>
    /// Result value. The parameterless default means failure, and only the two-argument constructor
    /// sets Success.
    /// </summary>
    internal struct CouponResponse {
        public readonly bool Success;
        public readonly ItemType RewardType;
        public readonly int RewardCount;
        public CouponResponse(ItemType rewardType, int rewardCount) {
            Success = true;
            RewardType = rewardType;
            RewardCount = rewardCount;
        }
    }
}
