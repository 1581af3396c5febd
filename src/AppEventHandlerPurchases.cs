public partial class AppEventHandler {
    // Pack Ini
    public const string DoubleCoinsId = "com.br.anime.girl.run.free.doublecoins";
    /// <summary>
    /// Fixed store ids. InitBilling registers this one together with DoubleCoinsId, and the
    /// purchase and reconcile paths match them. Because they are constants, they can serve as
    /// switch case labels.
    /// </summary>
    public const string NoAdsId = "com.br.anime.girl.run.free.noads";
    public const string PackIniId = "com.br.anime.girl.run.free.pack_01";
    public const string PackStarterId = "com.br.anime.girl.run.free.packstarter";
    public const string PackSkinsId = "com.br.anime.girl.run.free.pack02";
    public const string PackCarsId = "com.br.anime.girl.run.free.pack03";
    public const string PackStarterShopId = "com.br.anime.girl.run.free.starterpackshop";
    public const string PackBoostId = "com.br.anime.girl.run.free.boostpack";
    public const string PackShopSkinsId = "com.br.anime.girl.run.free.unlockallskins";
    public const string PackShopCarsId = "com.br.anime.girl.run.free.unlockallcars";

    // Pack Ryusei
    public const string player3Id = "com.br.anime.girl.run.free.ryusei";

    // Pack Nayoko
    public const string player4Id = "com.br.anime.girl.run.free.nayoko";


    //Pack Unlock All Old
    private const string oldUnlockAllId = "com.br.anime.girl.run.free.unlockall";

    /// <summary>
    /// Static, so InitBilling registers products and listeners only once per run, even if
    /// AppEventHandler is created again.
    /// </summary>
    static bool listnersAddedBilling = false;



}
