using System.Collections.Generic;
using System.Linq;
using BelmeZa;
using com.garrarel.mobs.module.shop.template;
using com.garrarel.snowstorm.template;
using FullSerializer;

namespace com.garrarel.mobs.module.shop.template
{
    /// <summary>
    /// A store product: the hard currency it gives, or a one-time purchase.
    /// </summary>
    public class ShopArticleTemplate : Template
    {
        [fsProperty("externalProductId")] public string externalProductId;
        [fsProperty("hardCurrency")] public int hardCurrency;
        [fsProperty("oneTimePurchase")] public bool oneTimePurchase;
    }

    /// <summary>
    /// A promotion giving more of an article while it is active.
    /// </summary>
    public class QuantityPromotionTemplate : Template
    {
        [fsProperty("articleId")] public string articleId;
        [fsProperty("bonusQuantity")] public int bonusQuantity;
        [fsProperty("active")] public bool active;
    }

    /// <summary>
    /// The active promotion of an article.
    /// </summary>
    public class Promo
    {
        public ShopArticleTemplate m_Article;
        public QuantityPromotionTemplate m_Promotion;
    }
}

/// <summary>
/// The shop's articles and promotions, from the templates.
/// </summary>
public class ShopManager : MonoSingleton<ShopManager>
{
    readonly HashSet<string> m_ActivatedOneTimePurchases = new HashSet<string>();

    public bool Initialized { get; private set; }

    protected override void Init()
    {
        Initialized = true;
    }

    static List<ShopArticleTemplate> Articles()
    {
        return TemplateManager.Instance.TemplateCache.GetByType<ShopArticleTemplate>();
    }

    ShopArticleTemplate GetArticle(string aExternalProductId)
    {
        return Articles().FirstOrDefault(a => a.externalProductId == aExternalProductId);
    }

    public Promo GetActivePromoByExternalProductId(string aExternalProductId)
    {
        ShopArticleTemplate article = GetArticle(aExternalProductId);
        QuantityPromotionTemplate promotion = article == null ? null : TemplateManager.Instance.TemplateCache.GetByType<QuantityPromotionTemplate>()
            .FirstOrDefault(p => p.active && p.articleId == article.Id);
        return promotion == null ? null : new Promo { m_Article = article, m_Promotion = promotion };
    }

    /// <summary>
    /// The consumable articles, each with its active promotion or null.
    /// </summary>
    public List<KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>> GetPromoAndArticles()
    {
        return Articles().Where(a => !a.oneTimePurchase).Select(a =>
        {
            Promo promo = GetActivePromoByExternalProductId(a.externalProductId);
            return new KeyValuePair<ShopArticleTemplate, QuantityPromotionTemplate>(a, promo == null ? null : promo.m_Promotion);
        }).ToList();
    }

    /// <summary>
    /// The one-time purchases by product id, with the hard currency each gives.
    /// </summary>
    public Dictionary<string, int> GetOneTimePurchasesShop_ProductID()
    {
        return Articles().Where(a => a.oneTimePurchase).ToDictionary(a => a.externalProductId, a => a.hardCurrency);
    }

    /// <summary>
    /// The hard currency the product gives, its active promotion included; 0 for an unknown one.
    /// </summary>
    public int GetHardCurrencyValueByExternalProductId(string aExternalProductId)
    {
        ShopArticleTemplate article = GetArticle(aExternalProductId);
        Promo promo = GetActivePromoByExternalProductId(aExternalProductId);
        return article == null ? 0 : article.hardCurrency + (promo == null ? 0 : promo.m_Promotion.bonusQuantity);
    }

    public bool IsOneTimePurchase(string aExternalProductId)
    {
        ShopArticleTemplate article = GetArticle(aExternalProductId);
        return article != null && article.oneTimePurchase;
    }

    public bool IsOneTimePurchaseActive(string aExternalProductId)
    {
        return m_ActivatedOneTimePurchases.Contains(aExternalProductId);
    }

    /// <summary>
    /// A one-time purchase gives its hard currency once.
    /// </summary>
    public void ActivateOneTimePurchase(string aExternalProductId)
    {
        if (m_ActivatedOneTimePurchases.Add(aExternalProductId))
        {
            CurrencyManager.Instance.AddHardCurrency(GetHardCurrencyValueByExternalProductId(aExternalProductId), true);
        }
    }
}
