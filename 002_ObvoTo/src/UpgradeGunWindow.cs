/*
 * Keeps the crystal coin panel shown while this window is up and hides it on close or when the
 * window is made invisible; OnBackPressed returns true only when the panel is shown and
 * CloseBuyWindow returns true, marking the back press as handled.
 */
using System.Collections;

internal class UpgradeGunWindow : ORWindow
{
    protected override IEnumerator CEnter()
    {
        UIManager.GetCrystalCoinPanel().Show();

        yield return StartCoroutine(base.CEnter());
    }

    public override void Close()
    {
        UIManager.GetCrystalCoinPanel().Hide();

        base.Close();
    }

    public override void SetVisible(bool visible)
    {
        if (!visible)
        {
            UIManager.GetCrystalCoinPanel().Hide();
        }
        base.SetVisible(visible);
    }

    public bool OnBackPressed()
    {
        var crystalPanel = UIManager.GetCrystalCoinPanel();
        if (crystalPanel.IsShown)
        {
            if (crystalPanel.CloseBuyWindow())
            {
                return true;
            }
        }
        return false;
    }
}
