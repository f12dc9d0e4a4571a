/*
 * Feeds four JSON config tables into the global config by key and checks the typed lobby data
 * built from them. The cash-shop rows are stored out of order, so each one is picked by shop id.
 * The VIP rows supply begin experience, text parameters and an unlocked gun. A table with no typed
 * checks here is expected to be kept verbatim in the raw map.
 */
using System.Collections.Generic;
using System.Linq;
using Studio;
using Studio.BC;
using UnityEngine;
using Xunit;

public class DataConfigTests
{
	const string GunConfig = "{\"items\":{\"gun_groups\":[{\"group_id\":1,\"gun\":[1],\"skills\":[]}],\"guns\":[{\"id\":1,\"group_id\":1,\"bullet_multiple\":[],\"gun_skin\":[]}],\"wings\":[],\"frames\":[],\"borders\":[]}}";
	const string CashShop = "{\"items\":[{\"id\":2,\"shop_id\":102,\"key\":\"gold_2\",\"loc_id\":\"GOLD\",\"cost_original\":500,\"curency\":1,\"order\":2,\"hidden\":0,\"quantity\":5000},"
		+ "{\"id\":1,\"shop_id\":101,\"key\":\"gold_1\",\"loc_id\":\"GOLD\",\"cost_original\":100,\"curency\":1,\"order\":1,\"hidden\":1,\"quantity\":1000}]}";
	const string VipInfo = "{\"items\":[{\"level\":0,\"total_exp_require\":0,\"exp_next_level\":100,\"desc\":\"ID_VIP_0\",\"loc_desc_params\":[\"5\"]},"
		+ "{\"level\":1,\"total_exp_require\":100,\"exp_next_level\":400,\"desc\":\"ID_VIP_1\",\"gun_unlock\":[1]}]}";

	[Fact]
	public void GlobalConfigTablesLoadIntoTheLobbyData()
	{
		Loop.Reset();   // a fresh BCCache: not the one a started game filled
		var config = BCCache.Api.DataConfig;
		config.LoadData("gun_config", GunConfig);
		config.LoadData("cash_shop", CashShop);
		config.LoadData("level_vip_info", VipInfo);
		config.LoadData("daily_login", "{\"items\":[]}");

		// Only shop ids 101 and 102 are kept, so other shop rows in the cache do not change the
		// count of 2. Row 101 has hidden 1 and cost_original 100; row 102 has curency 1, which is
		// expected to read back as gold.
		var shop = config.Shop.Where(s => s.ShopId == 101 || s.ShopId == 102).ToList();
		Assert.Equal(2, shop.Count);
		var hidden = shop.Single(s => s.ShopId == 101);
		Assert.True(hidden.IsHidden);
		Assert.Equal(100, hidden.Cost);
		Assert.Equal(EnumChargeUnit.Gold, shop.Single(s => s.ShopId == 102).ChargeUnit);

		// VIP level 1's begin experience comes from its total_exp_require of 100. Its gun_unlock
		// [1] should resolve to the gun with id 1 from the gun table loaded first.
		Assert.Equal(100, config.VipInfo[1].BeginExp);
		Assert.Equal(new List<string> { "5" }, config.VipInfo[0].LocParams);
		Assert.Equal(1, config.VipInfo[1].Gun.ID);
		Assert.Equal("{\"items\":[]}", config.RawDataConfig["daily_login"]);
	}
}
