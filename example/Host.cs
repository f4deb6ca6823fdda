// The host's part (what the Unity editor saved and what the player does): builds the scene and the
// prefabs in code, loads the config, runs the frame loop with a fixed step and carries out commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameD;
using People;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Stands in for a particle system's stop action "Destroy": the effect object goes after its life.
/// </summary>
public class ParticleStopDestroy : MonoBehaviour
{
    /// <summary>
    /// Seconds from this object's Start to its removal; Effect sets it per template, for example
    /// 1.5 for the player's DeathBoom and 0.5 for a virus hit.
    /// </summary>
    public float life = 1;

    /// <summary>
    /// Start runs only once the object is active, so an inactive template built by Effect never
    /// starts its own timer; only an active copy does.
    /// </summary>
    void Start()
    {
        // The delayed Destroy removes the whole effect object, children included, life seconds
        // after Start.
        Destroy(gameObject, life);
    }
}

public static class Host
{
    /// <summary>
    /// Each Step advances the engine by 1/30 s (about 0.0333), so RunFor(1) runs about 30 steps and
    /// a "wait 0.5" command about 15.
    /// </summary>
    public const float FrameTime = 1f / 30;
    /// <summary>
    /// The project's physics layers: viruses pass through each other, and so do bullets.
    /// </summary>
    const int VirusLayer = 8, BulletLayer = 9;

    /// <summary>
    /// The scene's root objects, in activation order.
    /// </summary>
    public static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// RunFor, Command and Command's trailing steps all check this flag, so a quit request ends any
    /// running wait within one step.
    /// </summary>
    public static bool Done => Engine.quitRequested;

    #region Scene

    /// <summary>
    /// Builds every root inactive, sets the fields, then activates GameManager first and the rest
    /// after it. No frame runs yet, so a caller can still change things before the first Start.
    /// </summary>
    public static void Build(bool udp = false)
    {
        // Roots from an earlier Build are only dropped from the list, not destroyed, so only this
        // build's roots are activated below and searched by Click and Screen.
        roots.Clear();
        // Both config instances must be loaded before Build; devStars is read at index 0 here, and
        // BuildMenu also needs at least two weapon items.
        var cfg = GameConfig.Instance;
        var w2 = GameConfigWeapon2.Instance;

        // GameManager is the first root added, so it is first in roots and the final loop
        // activates it before everything else.
        var gm = Root("GameManager").AddComponent<GameManager>();
        gm.audioSource = Comp<AudioSource>(gm.transform, "Audio");
        gm.audioSourceBgm = Comp<AudioSource>(gm.transform, "Bgm");
        gm.runMode = GameManager.RunMode.SDKFunc;
        gm.adsButtonHideMode = GameManager.AdsButtonHideMode.AlwaysShow;
        gm.gamePayOn = true;
        gm.internalTool = false;
        // Save data starts at level 1 in each upgrade, with the first configured weapon selected
        // and empty lists rather than null ones.
        var sd = new SaveData2
        {
            dLv_fireSpeed = 1, dLv_fireDamage = 1, dLv_coinValue = 1, dLv_coinValue2 = 1,
            curSelectWeapon2 = w2.devStars[0].weaponName,
            dlv_secondWeaponPara = new List<SaveData2.secondWeaponParaStr>(),
            secretCodeUsed = new List<string>(),
        };
        // Private serialized fields of the saved first values, as the inspector holds them.
        JsonUtility.FromJsonOverwrite("{\"voiceOn\":true,\"shakeOn\":true,\"energy\":30}", sd);
        // The save object is assigned only after the JSON overwrite, so GameManager never sees it
        // without those three fields.
        gm.saveData = sd;

        // Go places every object at z = 0, so a camera at z = -10 sits in front of the whole
        // scene; orthographicSize 10 gives a view 20 units high.
        var cam = Root("Main Camera").AddComponent<Camera>();
        cam.orthographicSize = 10;
        cam.transform.position = new Vector3(0, 0, -10);
        var cc = cam.gameObject.AddComponent<CameraControl>();
        cc.shockForce = new Vector3(0.3f, 0.3f, 0);
        // The UI camera stays at the origin and is reached only through gm.camUI.
        var camUI = Root("UI Camera").AddComponent<Camera>();
        camUI.orthographicSize = 10;
        gm.camUI = camUI;

        var bac = Root("GameBac");
        bac.AddComponent<SpriteRenderer>();
        bac.AddComponent<Animator>();
        bac.AddComponent<GameBac>();

        // The game area must exist before the Creater, which is parented under it.
        var area = BuildGameArea(cam);
        BuildPlayer();
        // The viruses live under the game area, so they shake with its walls.
        var creater = Go("Creater", area.transform).AddComponent<Creater>();
        creater.virusPrefab = VirusPrefab();
        creater.bornDelta = 1.5f;
        // The loop casts each index to ToolType, so toolItems must list its entries in the enum's
        // value order; at most ten get a prefab and any entries past ten keep their config value.
        for (int i = 0; i < cfg.toolItems.Length && i < 10; i++)
        {
            cfg.toolItems[i].toolItem = ToolItemPrefab((ToolItem.ToolType)i);
        }

        // BuildUI runs after the gameplay roots, so the UI root comes later in roots and is
        // activated after them.
        BuildUI(w2);

        // The ads icon and its click button start hidden; the button is a child of the icon, so it
        // shows only while the icon does.
        var ads = Root("Ads").AddComponent<Ads>();
        ads.icon = Img(ads.transform, "AdsIcon");
        Btn(ads.icon.transform, "AdsClick", ads.Click);
        ads.icon.gameObject.SetActive(false);

        // The UdpListener root exists only when udp is true; otherwise Test is never added.
        if (udp)
        {
            Root("UdpListener").AddComponent<Test>();
        }
        // Activation follows the list's order, so GameManager wakes first and the UI last.
        foreach (var r in roots)
        {
            r.SetActive(true);
        }
    }

    /// <summary>
    /// IgnoreLayerCollision changes the global Physics2D settings, not this area, so each Build
    /// repeats it.
    /// </summary>
    static GameArea BuildGameArea(Camera cam)
    {
        Physics2D.IgnoreLayerCollision(VirusLayer, VirusLayer);
        Physics2D.IgnoreLayerCollision(BulletLayer, BulletLayer);
        var ga = Root("GameArea").AddComponent<GameArea>();
        var t = ga.transform;
        ga.gameCamera = cam;
        // The enter point at y = -14 lies below a view 20 units high centred on the camera at y =
        // 0; the open-UI point is at y = 1.
        ga.PlayerEnterPoint = Go("PlayerEnterPoint", t, 0, -14).transform;
        ga.PlayerOpenUIPoint = Go("PlayerOpenUIPoint", t, 0, 1).transform;
        // Each normal points into the play area: the left wall's is +x, the right's -x, the
        // upper's -y and the lower's +y. Go places all four at the area's origin, and nothing here
        // moves them.
        ga.sideWallL = Wall(t, "WallL", "WallSide", new Vector2(1, 0), new Vector2(1, 40));
        ga.sideWallR = Wall(t, "WallR", "WallSide", new Vector2(-1, 0), new Vector2(1, 40));
        ga.WallU = Wall(t, "WallU", "WallU", new Vector2(0, -1), new Vector2(40, 3));
        ga.WallD = Wall(t, "WallD", "WallD", new Vector2(0, 1), new Vector2(40, 1));
        ga.sideWallOffset = 0.5f;
        ga.wallDOffset = -0.5f;
        ga.InsRangeShrink = 1.2f;
        ga.InsRangeAddY = 1;
        // The area gets an Animator, but no state is added to it here.
        ga.gameObject.AddComponent<Animator>();
        return ga;
    }

    /// <summary>
    /// A wall takes its tag, a Wall component with its inward normal and a box collider of the
    /// given size; the returned transform is what GameArea stores.
    /// </summary>
    static Transform Wall(Transform parent, string name, string tag, Vector2 normal, Vector2 size)
    {
        var g = Go(name, parent);
        g.tag = tag;
        g.AddComponent<Wall>().normal = normal;
        g.AddComponent<BoxCollider2D>().size = size;
        return g.transform;
    }

    /// <summary>
    /// The player is a root at (0, -6), tagged "Player", with a 1×1 box collider.
    /// </summary>
    static Player BuildPlayer()
    {
        var g = Root("Player", 0, -6);
        g.tag = "Player";
        var t = g.transform;
        g.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        g.AddComponent<Animator>();
        var p = g.AddComponent<Player>();
        var fly = g.AddComponent<PlayerFly>();
        Comp<SpriteRenderer>(t, "Head");
        p.FirePoint = Go("FirePoint", t, 0, 0.8f).transform;
        p.wingmanPos = Go("wingmanPos", t, -1.5f, -0.8f).transform;
        p.deathBoom = Effect("DeathBoom", 1.5f);
        p.deathBoomV = new AudioClip { name = "deathBoom" };
        p.shield = Ps(t, "Shield");
        p.shield.gameObject.SetActive(false);
        p.beginEnergyCost = Ps(t, "BeginEnergyCost");
        p.finEnergyReward = Ps(t, "FinEnergyReward");
        p.updateBoom = Ps(t, "UpdateBoom");
        // The chained assignments give PlayerFly and Player the same particle system objects, so
        // both drive a single set of effects.
        fly.fireOnAttack = p.fireOnAttack = Ps(t, "FireOnAttack");
        fly.flyNormal = p.flyNormal = new[] { Ps(t, "FlyNormal") };
        fly.flyFight = p.flyFight = new[] { Ps(t, "FlyFight") };
        p.MoveEdgeDis = 0.6f;
        p.BaseMoveSpeed = 25;
        p.offset = 0.45f;
        p.passLevelSpeed = 0.8f;
        p.lightDelta = 0.25f;
        // Normal bullets use damageP 1 and damage bullets 2; the gold flag goes to moneyShot; the
        // F_ variants differ only in DestroyAfterHpOver, 1000000 instead of 0.
        p.bullet = Bullet("Bullet", 1, false, 0);
        p.bulletDamage = Bullet("BulletDamage", 2, false, 0);
        p.bulletGold = Bullet("BulletGold", 1, true, 0);
        p.bulletDamageGold = Bullet("BulletDamageGold", 2, true, 0);
        p.F_bullet = Bullet("F_Bullet", 1, false, 1000000);
        p.F_bulletDamage = Bullet("F_BulletDamage", 2, false, 1000000);
        p.F_bulletGold = Bullet("F_BulletGold", 1, true, 1000000);
        p.F_bulletDamageGold = Bullet("F_BulletDamageGold", 2, true, 1000000);
        return p;
    }

    /// <summary>
    /// Each bullet is an inactive root template that is not in roots, so Build never activates it
    /// and Click and Screen never search it.
    /// </summary>
    static GameObject Bullet(string name, float damageP, bool gold, float hpOver)
    {
        var g = Go(name, null);
        // The bullet layer lets Physics2D skip collisions between two bullets.
        g.layer = BulletLayer;
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<Move_Simple>().speed = 25;
        var c = g.AddComponent<Collision_Bullet>();
        c.damageFromPlayer = true;
        c.damageP = damageP;
        c.moneyShot = gold;
        c.DestroyAfterHpOver = hpOver;
        g.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.6f);
        return g;
    }

    /// <summary>
    /// The virus template is an inactive root on the virus layer, so viruses ignore each other.
    /// </summary>
    static VirusCommon VirusPrefab()
    {
        var g = Go("Virus", null);
        g.layer = VirusLayer;
        var v = g.AddComponent<VirusCommon>();
        v.SizeLevelNode = Go("SizeLevelNode", g.transform).transform;
        v.srBody = Comp<SpriteRenderer>(v.SizeLevelNode, "Body");
        // The hit box scales with the size level and virusBig; the body takes its collisions.
        v.SizeLevelNode.gameObject.layer = VirusLayer;
        // The collider sits on SizeLevelNode, not on the root that holds the Rigidbody2D, so the
        // hit box follows that node's scale.
        v.SizeLevelNode.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        g.AddComponent<Rigidbody2D>();
        var canvas = Comp<Canvas>(g.transform, "HPCanvas");
        v.textHP = Txt(canvas.transform, "VirusHP");
        // SortingGroup keeps the virus's sprites and HP canvas sorted together as one unit.
        g.AddComponent<SortingGroup>();
        // BeHit is a 0.2 s state on layer 0 that does not loop.
        Ani(g, "BeHit", 0, 0.2f, false);
        v.hitEffect = Effect("VirusHit", 0.5f);
        v.hitEffect2 = Effect("VirusHit2", 0.5f);
        v.deathEffect = Effect("VirusDeath", 1);
        // The template's prefab field refers to the template itself.
        v.prefab = v;
        v.audioClip = new AudioClip { name = "virusDeath" };
        return v;
    }

    /// <summary>
    /// One inactive template per tool type; Build stores it in the config entry whose index equals
    /// the enum value.
    /// </summary>
    static ToolItem ToolItemPrefab(ToolItem.ToolType type)
    {
        var g = Go("ToolItem_" + type, null);
        g.AddComponent<SpriteRenderer>();
        var ti = g.AddComponent<ToolItem>();
        ti.toolType = type;
        ti.audioClip = new AudioClip { name = "toolItem" };
        ti.speed = 3;
        ti.speedFall = 0.5f;
        // Only virusBig, playerSlow and virusFast count as debuffs; every other type, including
        // any added later, counts as a buff.
        ti.BuffElseDebuff = type != ToolItem.ToolType.virusBig && type != ToolItem.ToolType.playerSlow
            && type != ToolItem.ToolType.virusFast;
        // Process loops every 0.4 s and raises DestroyTryOnLight 0.3 s into each loop.
        Ani(g, "Process", 0, 0.4f, true, "DestroyTryOnLight", 0.3f);
        g.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        return ti;
    }

    /// <summary>
    /// A weapon bullet inside its weapon prefab; with a CollisionBase explosion child if boomSize > 0.
    /// </summary>
    static GameObject WeaponBullet(Transform weapon, string name, float speed, Vector2 size, bool fromPlayer, float boomSize, out CollisionBase boom)
    {
        // Unlike Bullet, this bullet is a child of its weapon, so Go leaves it active and it is
        // turned off on the next line.
        var g = Go(name, weapon);
        g.SetActive(false);
        g.layer = BulletLayer;
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<Move_Simple>().speed = speed;
        var c = g.AddComponent<Collision_Bullet>();
        c.damageFromPlayer = fromPlayer;
        c.DestroyAfterHpOver = 1;
        g.AddComponent<BoxCollider2D>().size = size;
        // boom stays null unless boomSize is positive.
        boom = null;
        if (boomSize > 0)
        {
            boom = Comp<CollisionBase>(g.transform, "Boom");
            boom.gameObject.layer = BulletLayer;
            // The explosion box is square, boomSize on each side: 2×2 for the fire ball and 3×3
            // for the missile.
            boom.gameObject.AddComponent<BoxCollider2D>().size = Vector2.one * boomSize;
        }
        return g;
    }

    static SecondWeaponBase[] WeaponPrefabs()
    {
        // The fire ball's two fire points sit at x = ±0.8, y = 0.3.
        var fb = Go("SecondWeaponFireBall", null).AddComponent<SecondWeaponFireBall>();
        fb.FirePointL = Go("FirePointL", fb.transform, -0.8f, 0.3f).transform;
        fb.FirePointR = Go("FirePointR", fb.transform, 0.8f, 0.3f).transform;
        fb.bulletFireBall = WeaponBullet(fb.transform, "FireBall", 12, new Vector2(0.6f, 0.6f), true, 2, out fb.boomPrefab);
        // FireLoopR on layer 0 raises FireR and FireLoopL on layer 1 raises FireL, each 0.05 s
        // into its 0.5 s loop; each layer also gets a one-second looping Null state.
        var a = Ani(fb.gameObject, "FireLoopR", 0, 0.5f, true, "FireR", 0.05f);
        a.AddState("FireLoopL", 1, 0.5f, true, new AnimationEvent { time = 0.05f, functionName = "FireL" });
        a.AddState("Null", 0, 1, true);
        a.AddState("Null", 1, 1, true);

        var fp = Go("SecondWeaponFlyPan", null).AddComponent<SecondWeaponFlyPan>();
        fp.firePoints = new[] { Go("FirePointL", fp.transform, -1, 0).transform, Go("FirePointR", fp.transform, 1, 0).transform };
        // The fly pan bullet is 1×1 at speed 8 with no explosion, so the out value is discarded.
        fp.bulletPrefab = WeaponBullet(fp.transform, "FlyPan", 8, new Vector2(1, 1), true, 0, out _);

        var ls = Go("SecondWeaponLaser", null).AddComponent<SecondWeaponLaser>();
        ls.firePoint = Go("FirePoint", ls.transform, 0, 1).transform;
        // The laser's template is the inactive Laser container, not the beam itself.
        var beam = Go("Laser", ls.transform);
        beam.SetActive(false);
        // The beam has speed 0 and is not marked as player damage. Its 0.4×12 box sits at y = 6.5
        // in the container, so it spans y = 0.5 to 12.5.
        var beamBody = WeaponBullet(beam.transform, "Beam", 0, new Vector2(0.4f, 12), false, 0, out _);
        // WeaponBullet deactivates the beam; turning it back on leaves it active inside its
        // inactive container.
        beamBody.SetActive(true);
        beamBody.transform.localPosition = new Vector3(0, 6.5f, 0);
        // The beam's DestroyAfterHpOver is raised from 1 to 1000000, the value the F_ bullets use.
        beamBody.GetComponent<Collision_Bullet>().DestroyAfterHpOver = 1000000;
        ls.bulletPrefab = beam;

        var ms = Go("SecondWeaponMissile", null).AddComponent<SecondWeaponMissile>();
        ms.firePoint = Go("FirePoint", ms.transform, 0, 1).transform;
        // boomSize 3 is positive, so ms.boom is never null here and the next line can read its
        // gameObject.
        ms.bulletPrefab = WeaponBullet(ms.transform, "Missile", 10, new Vector2(0.4f, 0.8f), true, 3, out ms.boom);
        ms.boomObj = ms.boom.gameObject;
        // The order fire ball, fly pan, laser, missile is matched by index to w2.devStars in
        // BuildMenu.
        return new SecondWeaponBase[] { fb, fp, ls, ms };
    }

    static void BuildUI(GameConfigWeapon2 w2)
    {
        var ui = Root("UI").transform;
        // ClickVoice must be on the UI root before BuildMenu, because Tab copies its clip from
        // there.
        ui.gameObject.AddComponent<ClickVoice>().clip = new AudioClip { name = "click" };
        BuildMenu(ui, w2);
        BuildPlaying(ui);

        var fin = Window<GameFinishWindow>(ui, "GameFinishWindow");
        fin.titleText = Txt(fin.transform, "FinishTitle");
        fin.moneyText = Txt(fin.transform, "FinishMoney");
        Btn(fin.transform, "ToMenu", fin.ToMenu);

        var shop = Window<GameShopWindow>(ui, "GameShopWindow");
        var st = shop.transform;
        // The shop arrays are parallel, one slot per item: item 3 costs 20 and pairs with reward
        // 200 and extra 40. All four must have length 4 to match the loop.
        shop.money2ItemPrice = new[] { 3, 5, 10, 20 };
        shop.money2ItemReward = new[] { 30, 50, 100, 200 };
        shop.money2ItemRewardEx = new[] { 0, 5, 15, 40 };
        shop.money2Items = new Transform[4];
        shop.money2EffectPos = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            shop.money2Items[i] = ShopItem(st, "Ruby" + i);
            // Each item's effect position is the item's own transform.
            shop.money2EffectPos[i] = shop.money2Items[i];
        }
        // The VIP arrays are parallel across three tiers: tier 2 holds 30 days, price 30, reward 8
        // and energy 30.
        shop.VIPDays = new[] { 3, 7, 30 };
        shop.VIPItemsPrice = new[] { 6, 12, 30 };
        shop.VIPItemsRewardMoney2 = new[] { 5, 6, 8 };
        shop.VIPItemsRewardEnergy = new[] { 20, 25, 30 };
        shop.VIPItems = new Transform[3];
        shop.VIPEffectPos = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            shop.VIPItems[i] = ShopItem(st, "VIP" + i);
            shop.VIPEffectPos[i] = shop.VIPItems[i];
        }
        shop.vipLeftText = Txt(st, "VIPLeft");
        Btn(st, "BackToMenu", shop.BackToMenu);

        var vip = Window<GameVIPGiftWindow>(ui, "GameVIPGiftWindow");
        vip.RubyText = Txt(vip.transform, "VIPRuby");
        vip.EnergyText = Txt(vip.transform, "VIPEnergy");
        vip.vipLeftText = Txt(vip.transform, "VIPLeftDays");
        vip.ClaimButton = Btn(vip.transform, "ClaimVIP");
        // ClaimText is a child of ClaimButton, so it is hidden with the button.
        vip.ClaimText = Txt(vip.ClaimButton.transform, "ClaimVIPText");
        vip.rubyEffectPos = vip.RubyText.transform;
        vip.energyEffectPos = vip.EnergyText.transform;
        Btn(vip.transform, "CloseVIP", () => vip.Close());

        var claim = Window<GameAdsClaimWindow>(ui, "GameAdsClaimWindow");
        Txt(claim.transform, "ClaimInfo", "领取离线收益 (看广告3倍)");
        claim.claimButton = Btn(claim.transform, "Claim");
        // Claim3X is an AdButton, so it carries the ad visibility components that the plain Claim
        // button does not.
        claim.claimButton3X = AdButton(claim.transform, "Claim3X");
        Btn(claim.transform, "CloseClaim", () => claim.Close());

        // The same builder fills both exchange windows; the flag sets transMoneyElseEnergy and
        // picks a distinct close button name for each.
        Money2Window(Window<GameMoney2WindowToMoney>(ui, "GameMoney2WindowToMoney"), true);
        Money2Window(Window<GameMoney2WindowToEnergy>(ui, "GameMoney2WindowToEnergy"), false);

        var buy = Window<GameBuyMoney2Window>(ui, "GameBuyMoney2Window");
        // rewardMoney2 is set before the info text, so the text includes the value 5.
        buy.rewardMoney2 = 5;
        Txt(buy.transform, "BuyMoney2Info", "看广告领取" + buy.rewardMoney2 + "钻石");
        AdButton(buy.transform, "WatchAd", buy.WatchAd);
        Btn(buy.transform, "CloseBuyMoney2", () => buy.Close());

        var day = Window<GameDayGiftWindow>(ui, "GameDayGiftWindow");
        // Both rewards are set before the text that shows them.
        day.rewardMoney2 = 60;
        day.rewardEnergy = 50;
        Txt(day.transform, "DayGiftInfo", $"超值礼包: {day.rewardMoney2}钻石 + {day.rewardEnergy}体力");
        Btn(day.transform, "Buy", day.Buy);
        Btn(day.transform, "CloseDayGift", () => day.Close());

        var mark = Window<GameMarkWindow>(ui, "GameMarkWindow");
        Txt(mark.transform, "MarkInfo", "喜欢的话给个好评吧");
        Btn(mark.transform, "Mark", mark.Mark);
        Btn(mark.transform, "Later", mark.Later);

        var gift = Window<GameRandomGiftWindow>(ui, "GameRandomGiftWindow");
        var giftRoot = Go("GiftRoot", gift.transform);
        // The GiftInfo component sits on the multiplier's text object, which the roll's clip
        // toggles.
        gift.select = Txt(giftRoot.transform, "GiftMultiple").gameObject.AddComponent<GiftInfo>();
        // The roll's clip hides the multiplier and shows it again, so it rolls (OnEnable) on every play.
        gift.ani2 = giftRoot.AddComponent<Animator>();
        // The clip lasts 2 s: it hides GiftMultiple at 0 s, shows it at 0.1 s and raises
        // SendGiftOnAniEnd at 1.9 s, just before the end.
        gift.ani2.AddState("Process", 0, 2, false, new ActiveKey { time = 0, path = "GiftMultiple", active = false },
            new ActiveKey { time = 0.1f, path = "GiftMultiple", active = true }, new AnimationEvent { time = 1.9f, functionName = "SendGiftOnAniEnd" });
        giftRoot.AddComponent<GiftRoot>();
        gift.effectBeginPos = gift.ani2.transform;

        var relive = Window<GameReliveWindow>(ui, "GameReliveWindow");
        Txt(relive.transform, "ReliveTitle", "复活? 看广告或3钻石");
        relive.particleSystem = Ps(relive.transform, "ReliveEffect");
        relive.reliveButton = AdButton(relive.transform, "Relive");
        relive.reliveButtonRuby = Btn(relive.transform, "ReliveRuby");
        relive.reliveCountDownImg = Img(relive.transform, "ReliveCountDown");

        var set = Window<GameSettingWindow>(ui, "GameSettingWindow");
        Txt(set.transform, "SettingTitle", "设置: 震动 Shake / 声音 Voice");
        set.shock = Tgl(set.transform, "Shake");
        set.voice = Tgl(set.transform, "Voice");
        Btn(set.transform, "CloseSetting", () => set.Close());

        // ShowInfo hangs straight off the UI root with no Canvas of its own, so Visible judges it
        // only by whether it is active.
        var info = Go("ShowInfo", ui).AddComponent<ShowInfo>();
        info.text = Txt(info.transform, "Info");
    }

    /// <summary>
    /// A shop item is a container holding three texts and a button named "Buy" plus the item name,
    /// for example "BuyRuby2"; callers keep only the container.
    /// </summary>
    static Transform ShopItem(Transform shop, string name)
    {
        var t = Go(name, shop).transform;
        Txt(t, "RewardText");
        Txt(t, "RewardTextEx");
        Txt(t, "Price");
        Btn(t, "Buy" + name);
        return t;
    }

    /// <summary>
    /// The constraint makes T the window's own type, so one builder serves both GameMoney2Window
    /// subclasses.
    /// </summary>
    static void Money2Window<T>(GameMoney2Window<T> w, bool toMoney) where T : GameMoney2Window<T>
    {
        var t = w.transform;
        w.transMoneyElseEnergy = toMoney;
        w.effectBeginPos = t;
        w.slider = Comp<Slider>(t, "Slider");
        // The slider picks whole amounts from 1 to 20.
        w.slider.wholeNumbers = true;
        w.slider.minValue = 1;
        w.slider.maxValue = 20;
        w.textCost = Txt(t, "Cost");
        w.textCostSingle = Txt(t, "CostGems");
        w.textGot = Txt(t, "Got");
        Btn(t, "Add", w.Add);
        Btn(t, "Reduce", w.Reduce);
        w.yes = Btn(t, "Yes");
        // The two close buttons get different names, so Click can reach each one by name.
        Btn(t, toMoney ? "CloseToMoney" : "CloseToEnergy", () => w.Close());
    }

    static void BuildMenu(Transform ui, GameConfigWeapon2 w2)
    {
        var m = Window<GameMenuWindow>(ui, "GameMenuWindow");
        var t = m.transform;
        // Both sprites are empty, named objects created in code.
        m.buttonNormal = new Sprite { name = "buttonNormal" };
        m.buttonDisable = new Sprite { name = "buttonDisable" };
        m.energyNextText = Txt(t, "EnergyNext");
        m.textsLevelInfo = new[] { Txt(t, "LevelPrev"), Txt(t, "LevelCur"), Txt(t, "LevelNext") };
        m.headsLevelInfo = new[] { Img(t, "HeadPrev"), Img(t, "HeadCur"), Img(t, "HeadNext") };
        Btn(t, "ClickPlay", m.ClickPlay);
        Btn(t, "OpenMoney2ToMoneyWindow", m.OpenMoney2ToMoneyWindow);
        Btn(t, "OpenMoney2ToEnergyWindow", m.OpenMoney2ToEnergyWindow);
        // The shop button also gets the mute and pay controls.
        var shop = Btn(t, "ToGameShop", m.ToGameShop);
        shop.gameObject.AddComponent<MuteControlActiveState>();
        shop.gameObject.AddComponent<GamePayControl>();
        Btn(t, "ToVIPWindow", m.ToVIPWindow);
        // The lambda looks up GameSettingWindow.Instance at click time, not at build time.
        Btn(t, "ShowSetting", () => GameSettingWindow.Instance.Show());
        m.buyMoney2Button = AdButton(t, "OpenBuyMoney2Window");

        // The time-money button doubles as the parent of its value text, countdown text and fill
        // image, and as the effect position.
        var tm = Btn(t, "TimeMoneyClaim", m.TimeMoneyClaim).transform;
        m.timeMoneyValueText = Txt(tm, "TimeMoney");
        m.timeMoneyCountDownText = Txt(tm, "TimeMoneyLeft");
        m.timeMoneyImg = Img(tm, "TimeMoneyFill");
        m.timeMoneyEffectPos = tm;

        m.bottomToggleGroup = Comp<ToggleGroup>(t, "BottomTabs");
        // Each tab returns its panel; the fire and weapon toggles are kept as tutorial steps, and
        // the coin toggle is discarded.
        var fire = Tab(m, "TabFire", out m.step1, out m.LvUpEnable_1);
        var weapon = Tab(m, "TabWeapon", out m.step1_3, out m.LvUpEnable_2);
        var coin = Tab(m, "TabCoin", out _, out m.LvUpEnable_3);
        // Each Upgrade call fills three texts and returns the button named by its third argument.
        m.fireSpeedButton = Upgrade(fire, "FireSpeed", "DevFireSpeed", out m.fireSpeedLv, out m.fireSpeedValue, out m.fireSpeedInfoDev);
        m.fireDamageButton = Upgrade(fire, "FireDamage", "DevFireDamage", out m.fireDamageLv, out m.fireDamageValue, out m.fireDamageInfoDev);
        m.coinValueButton = Upgrade(coin, "CoinValue", "DevSetCoinValue", out m.coinValueLv, out m.coinValueValue, out m.coinValueInfoDev);
        m.coinValueButton2 = Upgrade(coin, "CoinValue2", "DevSetCoinValue2", out m.coinValueLv2, out m.coinValueValue2, out m.coinValueInfoDev2);
        m.updateMoneyEffect = Ps(coin, "UpdateMoneyEffect");
        m.updateMoneyEffect.gameObject.AddComponent<ParticleTest>();

        m.gameMenuSecondWeaponItemsToggleGroup = Comp<ToggleGroup>(weapon, "WeaponItems");
        var prefabs = WeaponPrefabs();
        // The item count is the smaller of the four prefabs and the configured stars: with three
        // devStars, only three items are built and the missile is left unused.
        m.gameMenuSecondWeaponItems = new GameMenuSecondWeaponItem[Math.Min(prefabs.Length, w2.devStars.Length)];
        for (int i = 0; i < m.gameMenuSecondWeaponItems.Length; i++)
        {
            // Each item's toggle takes the prefab's name with "SecondWeapon" replaced, so
            // "SecondWeaponFireBall" gives "WeaponFireBall" and a text named "WeaponFireBallName".
            var it = Tgl(m.gameMenuSecondWeaponItemsToggleGroup.transform, prefabs[i].name.Replace("SecondWeapon", "Weapon"), m.gameMenuSecondWeaponItemsToggleGroup)
                .gameObject.AddComponent<GameMenuSecondWeaponItem>();
            it.weaponName = w2.devStars[i].weaponName;
            Txt(it.transform, it.name + "Name", it.weaponName);
            it.secondWeaponPrefab = prefabs[i];
            m.gameMenuSecondWeaponItems[i] = it;
        }
        // The weapon tutorial shows a new weapon: the first to unlock after the starting one (the
        // config lists them by unlock level).
        m.step1_3_2 = m.gameMenuSecondWeaponItems[1].GetComponent<Toggle>();
        var ca = Go("SecondWeaponParaA", weapon).transform;
        var cb = Go("SecondWeaponParaB", weapon).transform;
        // Both parameter panels are active children of the weapon panel and are listed here
        // together.
        m.secondWeaponContents = new[] { ca.gameObject, cb.gameObject };
        m.secondWeaponParaAButton = Upgrade(ca, "WeaponParaA", "DevSecondWeaponA", out m.secondWeaponParaALv, out m.secondWeaponParaAValue, out m.secondWeaponParaAInfoDev);
        m.secondWeaponParaBButton = Upgrade(cb, "WeaponParaB", "DevSecondWeaponB", out m.secondWeaponParaBLv, out m.secondWeaponParaBValue, out m.secondWeaponParaBInfoDev);

        // Both tutorial overlays get a one-second looping Step state and start hidden.
        m.newPlayerHelp = Ani(Go("NewPlayerHelp", t), "Step", 0, 1, true);
        m.newPlayerHelpInfo = Txt(m.newPlayerHelp.transform, "HelpInfo");
        m.clickButton = Btn(m.newPlayerHelp.transform, "HelpStep");
        m.newPlayerHelp.gameObject.SetActive(false);
        m.newPlayerHelp3 = Ani(Go("NewPlayerHelp3", t), "Step", 0, 1, true);
        m.newPlayerHelpInfo3 = Txt(m.newPlayerHelp3.transform, "HelpInfo3");
        m.clickButton3 = Btn(m.newPlayerHelp3.transform, "HelpStep3");
        m.newPlayerHelp3.gameObject.SetActive(false);

        // The ship preview and the decorations, away from the play area.
        var preview = Go("ShipPreview", t, 100, 0).transform;
        var ship = Go("Ship", preview);
        ship.AddComponent<Animator>();
        var fly = ship.AddComponent<PlayerFly>();
        fly.fireOnAttack = Ps(ship.transform, "PreviewFire");
        fly.flyNormal = new[] { Ps(ship.transform, "PreviewFlyNormal") };
        fly.flyFight = new[] { Ps(ship.transform, "PreviewFlyFight") };
        // The preview ship fires PreviewBullet from its fire point every 0.3 s; the bullet object
        // is an active child of the ship.
        var pa = ship.AddComponent<Player_ani>();
        pa.firePoint = Go("PreviewFirePoint", ship.transform, 0, 0.8f).transform;
        pa.fireDelta = 0.3f;
        var pb = Go("PreviewBullet", ship.transform);
        pb.AddComponent<Bullet_ani>().speed = 10;
        pb.AddComponent<BoxCollider2D>().size = new Vector2(0.3f, 0.6f);
        pa.bullet = pb;
        var top = Go("PreviewTop", preview, 0, 8);
        // PreviewTop is moved to the project's "UI" layer and given a 10×1 box collider.
        top.layer = LayerMask.NameToLayer("UI");
        top.AddComponent<BoxCollider2D>().size = new Vector2(10, 1);
        var deco = Go("Decorations", t).AddComponent<PeopleTransformProcess>();
        deco.targets = new[] { Img(deco.transform, "Deco0").transform, Img(deco.transform, "Deco1").transform, Img(deco.transform, "Deco2").transform };
        for (int i = 0; i < 3; i++)
        {
            // Decoration i sits at x = -3 + 3i, so the three land at -3, 0 and 3, all at y = 7.
            deco.targets[i].localPosition = new Vector3(-3 + 3 * i, 7, 0);
        }
        deco.RealTime = true;

        var debug = Go("InternalTool", t);
        debug.AddComponent<InternalToolControl>();
        // The test button looks up GamePlayingWindow.Instance when clicked, so it needs the
        // playing window to exist by then.
        Btn(debug.transform, "TestPassLevel", () => GamePlayingWindow.Instance.TestPassLevel());
    }

    /// <summary>
    /// A bottom tab: its toggle shows its panel, with the "can level up" marker on the tab.
    /// </summary>
    static Transform Tab(GameMenuWindow m, string name, out Toggle toggle, out GameObject lvUp)
    {
        // The tab's toggle joins the bottom group, and its level-up marker is an image child named
        // after the tab, for example "TabFireLvUp".
        toggle = Tgl(m.bottomToggleGroup.transform, name, m.bottomToggleGroup);
        lvUp = Img(toggle.transform, name + "LvUp").gameObject;
        // The panel's name swaps "Tab" for "Panel", so "TabFire" gives "PanelFire"; it is a child
        // of the menu window, not of the toggle.
        var panel = Go(name.Replace("Tab", "Panel"), m.transform);
        // The UI's ClickVoice gathers only the controls active at its Start; a panel's own gathers its.
        panel.AddComponent<ClickVoice>().clip = m.transform.parent.GetComponent<ClickVoice>().clip;
        // Every panel starts hidden and appears only when its toggle turns on.
        panel.SetActive(false);
        // The listener passes the toggle's new bool straight to SetActive, so the panel always
        // follows the toggle's state.
        toggle.onValueChanged.AddListener(panel.SetActive);
        return panel.transform;
    }

    /// <summary>
    /// The texts are named from name plus "Lv", "Value" and "Cost", for example FireSpeedLv,
    /// FireSpeedValue and FireSpeedCost; the button takes the separate button name.
    /// </summary>
    static Button Upgrade(Transform parent, string name, string button, out Text lv, out Text value, out Text cost)
    {
        lv = Txt(parent, name + "Lv");
        value = Txt(parent, name + "Value");
        cost = Txt(parent, name + "Cost");
        return Btn(parent, button);
    }

    static void BuildPlaying(Transform ui)
    {
        var p = Window<GamePlayingWindow>(ui, "GamePlayingWindow");
        var t = p.transform;
        p.sliderLevelLeft = Comp<Slider>(t, "LevelLeftSlider");
        // With the slider's default minimum of 0 and a maximum of 1, its value is a fraction.
        p.sliderLevelLeft.maxValue = 1;
        p.textLevelLeft = Txt(t, "LevelLeft");
        p.textsLevelInfo = new[] { Txt(t, "PlayLevelPrev"), Txt(t, "PlayLevelCur"), Txt(t, "PlayLevelNext") };
        p.headsLevelInfo = new[] { Img(t, "PlayHeadPrev"), Img(t, "PlayHeadCur"), Img(t, "PlayHeadNext") };
        p.pauseMask = Img(t, "PauseMask");
        // At its strongest the pause mask is black at half opacity.
        p.pauseMaskMax = new Color(0, 0, 0, 0.5f);
        Btn(t, "ToMenu", p.ToMenu);
        var buffs = Go("Buffs", t).transform;
        // Each buff stores its icon fill and duration, for example 8 for fireSpeedAdd, 10 for
        // wingman and 4 for shield.
        p.fireSpeedAdd = Buff(buffs, "fireSpeedAdd", 8);
        p.virusSlow = Buff(buffs, "virusSlow", 6);
        p.moneyShot = Buff(buffs, "moneyShot", 8);
        p.fireDamageAdd = Buff(buffs, "fireDamageAdd", 8);
        p.wingman = Buff(buffs, "wingman", 10);
        p.virusBig = Buff(buffs, "virusBig", 6);
        p.playerSlow = Buff(buffs, "playerSlow", 5);
        p.virusFast = Buff(buffs, "virusFast", 5);
        p.forceHit = Buff(buffs, "forceHit", 8);
        p.shield = Buff(buffs, "shield", 4);
        p.newPlayerHelp = Go("NewPlayerHelp", t);
        Txt(p.newPlayerHelp.transform, "PlayHelpInfo", "按住拖动飞机, 松手慢动作");
        Btn(p.newPlayerHelp.transform, "CloseNewPlayerHelp", p.CloseNewPlayerHelp);
        p.newPlayerHelp.SetActive(false);
        // GameInfo gets a 0.1 s toNull state that does not loop.
        p.gameInfoAni = Ani(Go("GameInfo", t), "toNull", 0, 0.1f, false);
        p.gameInfoText = Txt(p.gameInfoAni.transform, "GameInfoText");

        // The wingman is an inactive root template at (-3, -13); it is not in roots, so Build
        // never activates it.
        var ai = Go("Wingman", null, -3, -13).AddComponent<AIPlayer>();
        ai.gameObject.AddComponent<SpriteRenderer>();
        ai.FirePoint = Go("FirePoint", ai.transform, 0, 0.6f).transform;
        p.aiPrefab = ai;
    }

    static GamePlayingWindow.BuffStr Buff(Transform parent, string name, float during)
    {
        var icon = Go("Buff_" + name, parent);
        icon.SetActive(false);
        Txt(icon.transform, "Buff", name);
        // The icon starts hidden; the playing window receives only the fill image and the
        // duration.
        return new GamePlayingWindow.BuffStr { buffUI = Img(icon.transform, name + "Fill"), buffDuring = during };
    }

    #endregion

    #region Building blocks

    /// <summary>
    /// Root objects are inactive until Build's final loop activates them in the order they were
    /// added here.
    /// </summary>
    static GameObject Root(string name, float x = 0, float y = 0)
    {
        var g = Go(name, null, x, y);
        roots.Add(g);
        return g;
    }

    /// <summary>
    /// A new object under parent; without a parent an inactive root (a prefab template or a root
    /// waiting for activation). Components are added after, so nothing wakes early.
    /// </summary>
    static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        var g = new GameObject(name);
        if (parent == null)
        {
            g.SetActive(false);
        }
        else
        {
            // The position is set after parenting, so x and y are local to the parent.
            g.transform.SetParent(parent);
        }
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static T Comp<T>(Transform parent, string name, float x = 0, float y = 0) where T : Component
    {
        // The new object is built first and the component added after, so the component wakes only
        // if the object is already active.
        return Go(name, parent, x, y).AddComponent<T>();
    }

    static Text Txt(Transform parent, string name, string text = "")
    {
        var t = Comp<Text>(parent, name);
        // By default the text starts empty.
        t.text = text;
        return t;
    }

    static Image Img(Transform parent, string name)
    {
        return Comp<Image>(parent, name);
    }

    static Button Btn(Transform parent, string name, UnityAction onClick = null)
    {
        var g = Go(name, parent);
        // The Image gives the button a graphic before the Button is added.
        g.AddComponent<Image>();
        var b = g.AddComponent<Button>();
        if (onClick != null)
        {
            b.onClick.AddListener(onClick);
        }
        return b;
    }

    /// <summary>
    /// A button that shows only while ads may be offered.
    /// </summary>
    static Button AdButton(Transform parent, string name, UnityAction onClick = null)
    {
        var b = Btn(parent, name, onClick);
        b.gameObject.AddComponent<MuteControlActiveState>();
        b.gameObject.AddComponent<AdsButtonControl>();
        return b;
    }

    static Toggle Tgl(Transform parent, string name, ToggleGroup group = null)
    {
        var t = Comp<Toggle>(parent, name);
        // A null group leaves the toggle ungrouped.
        t.group = group;
        return t;
    }

    static T Window<T>(Transform ui, string name) where T : Component
    {
        var g = Go(name, ui);
        // Every window gets its own Canvas, so disabling that canvas hides it from Visible, Click
        // and Screen.
        g.AddComponent<Canvas>();
        return g.AddComponent<T>();
    }

    static ParticleSystem Ps(Transform parent, string name)
    {
        return Comp<ParticleSystem>(parent, name);
    }

    /// <summary>
    /// An effect prefab (inactive template) that removes itself after its life.
    /// </summary>
    static ParticleSystem Effect(string name, float life)
    {
        // The template is inactive and the ParticleStopDestroy starts its timer only in an active
        // copy.
        var g = Go(name, null);
        var ps = g.AddComponent<ParticleSystem>();
        g.AddComponent<ParticleStopDestroy>().life = life;
        return ps;
    }

    static Animator Ani(GameObject g, string state, int layer, float length, bool loop, string eventName = null, float eventTime = 0)
    {
        var a = g.AddComponent<Animator>();
        if (eventName == null)
        {
            // Without an event name, no animation event is added.
            a.AddState(state, layer, length, loop);
        }
        else
        {
            a.AddState(state, layer, length, loop, new AnimationEvent { time = eventTime, functionName = eventName });
        }
        return a;
    }

    #endregion

    #region Running

    public static void Step()
    {
        // Each call advances the engine by exactly one fixed frame.
        Engine.Step(FrameTime);
    }

    public static void RunFor(float seconds)
    {
        // t adds up in float steps of FrameTime, so the step count is about seconds × 30; zero or
        // negative seconds run nothing, and a quit stops the loop at once.
        for (float t = 0; t < seconds && !Done; t += FrameTime)
        {
            Step();
        }
    }

    static bool Visible(Component c)
    {
        // An inactive object, or one under an inactive parent, is never visible.
        if (!c.gameObject.activeInHierarchy)
        {
            return false;
        }
        // The walk goes from the component up to the scene root; any disabled Canvas on the way
        // hides the component, and a branch with no Canvas at all counts as visible.
        for (var t = c.transform; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && !canvas.enabled)
            {
                return false;
            }
        }
        return true;
    }

    static IEnumerable<T> Shown<T>() where T : Behaviour
    {
        // Where(r => r) skips destroyed roots. GetComponentsInChildren leaves out inactive
        // children, and the results come in roots order, then in hierarchy order. Only enabled
        // components on visible branches remain.
        return roots.Where(r => r).SelectMany(r => r.GetComponentsInChildren<T>()).Where(c => c.enabled && Visible(c));
    }

    /// <summary>
    /// Presses the visible button of that name, or flips the visible toggle of that name.
    /// </summary>
    public static bool Click(string name)
    {
        // A button wins over a toggle of the same name, and the first match in hierarchy order is
        // used.
        var b = Shown<Button>().FirstOrDefault(q => q.gameObject.name == name);
        if (b != null)
        {
            b.onClick.Invoke();
            return true;
        }
        var t = Shown<Toggle>().FirstOrDefault(q => q.gameObject.name == name);
        if (t != null)
        {
            // Flipping isOn raises onValueChanged, which for a tab also shows or hides its panel.
            t.isOn = !t.isOn;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The visible texts as "name: text", in hierarchy order.
    /// </summary>
    public static List<string> Screen()
    {
        // Each entry is the object's name and its text, so a text "Info" holding "hi" gives "Info:
        // hi".
        return Shown<Text>().Select(q => q.gameObject.name + ": " + q.text).ToList();
    }

    /// <summary>
    /// Carries out one command line; false once the program should end.
    /// </summary>
    public static bool Command(string line)
    {
        // RemoveEmptyEntries lets several spaces separate words; a blank line gives no words.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            // A blank line runs no frames.
            return !Done;
        }
        switch (a[0])
        {
            case "click":
                // With no name given, the length check stops the line before Click runs, and an
                // empty name is printed.
                if (a.Length < 2 || !Click(a[1]))
                {
                    Console.WriteLine("no visible button or toggle: " + (a.Length < 2 ? "" : a[1]));
                }
                break;
            case "touch":
                // Missing or unreadable coordinates become 0, so "touch 1.5" gives (1.5, 0); the
                // touch stays held until "release".
                Input.SetTouch(new Vector2(Num(a, 1), Num(a, 2)));
                break;
            case "release":
                Input.SetTouch(null);
                break;
            case "key":
                // Enum.TryParse is case-sensitive here and also accepts a numeric string.
                if (a.Length < 2 || !Enum.TryParse(a[1], out KeyCode key))
                {
                    Console.WriteLine("unknown key: " + (a.Length < 2 ? "" : a[1]));
                    break;
                }
                // The key is held for exactly one step, then released before the two trailing
                // steps.
                Input.SetKey(key, true);
                Step();
                Input.SetKey(key, false);
                break;
            case "wait":
                // wait returns straight after RunFor and skips the two trailing steps.
                RunFor(Num(a, 1));
                return !Done;
            case "screen":
                foreach (var s in Screen())
                {
                    Console.WriteLine(s);
                }
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        // A frame or two between commands, so what the command started has happened.
        for (int i = 0; i < 2 && !Done; i++)
        {
            Step();
        }
        // False here means the engine asked to quit, so the caller should stop reading commands.
        return !Done;
    }

    static float Num(string[] a, int i)
    {
        // Parsing uses the invariant culture, so "0.5" works everywhere and "0,5" gives 0; a
        // missing argument also gives 0.
        return a.Length > i && float.TryParse(a[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
    }

    #endregion
}
