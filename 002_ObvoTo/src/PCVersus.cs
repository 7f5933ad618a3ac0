/*
 * Quits the application on back press and reports the press as handled.
 */
using UnityEngine;

public class PCVersus : ORMenu {
    internal override bool OnBackPressed() {
        Application.Quit();
        return true;
    }
}
