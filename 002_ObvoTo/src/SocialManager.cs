using System;

static public class SocialManager
{
	public static void ComposeFeedback()
	{
        // メール作成
		string mailAddress = "contact@studio.example";
        string subject = "";

        string platformName = "";
        #if UNITY_ANDROID
        platformName = "Android";
        #endif

        subject = "[Feedback] Own Kingdom " + platformName;
        // スペースなどのサブジェクト内の空白文字を置き換えてエンコードしておく。
        subject = Uri.EscapeDataString(subject);

        // 'mailto:example@address.tld?subject=subject%20text'な
        // 文字列を用意。
        string    url = "mailto:" + mailAddress + "?subject=" + subject;
        UnityEngine.Application.OpenURL(url);
    }


    public static void RateApp()
    {
        UnityEngine.Application.OpenURL("market://details?id=com.examplestudio.supersquad");
    }


}
