using ObvoTo.IAP;
using UnityEngine;

/// <summary>
/// Holds the game's store objects for the screens that find it with FindObjectOfType. UIManager adds it
/// to its own persistent object, so it is there in every scene.
/// </summary>
public class IAPProvider : MonoBehaviour {
    public GameIAP GameIAP { get; private set; }
    public IAPManager IAPManager { get; private set; }

    void Awake() {
        IAPManager = new IAPManager(GameIAP.GetAllProductIDs());
        GameIAP = new GameIAP(IAPManager);
    }
}
