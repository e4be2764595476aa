/*
 * Integration tests that import CSV, TXT, XLSX and XML files against a live host and then check
 * the saved products, stock history, tier prices, queued mails and run reports. Each test builds
 * its own template with a fresh folder and its column mappings. It then writes one file into that
 * folder, triggers a run and reads back the newest report for that template. Products and
 * templates get unique names and SKUs, so the tests sharing the "host" collection never read each
 * other's files or rows. One test toggles a stored plugin setting and restores it in a finally
 * block.
 */
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using MelveVo.Plugin.Feed.AutomaticUpdates.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Vendors;
using Nop.Services.Configuration;
using D = MelveVo.Plugin.Feed.AutomaticUpdates.Domain.ProductColumnDestination;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Tests;

/// <summary>
/// Imports run from the template's edit page (real and test mode) on files the tests make, read from a folder source
/// </summary>
[Collection("host")]
public class ImportTests(HostFixture host)
{
    /// <summary>
    /// One column mapping: the source is a header name, a zero-based column number or an XML path,
    /// depending on the file type. Markup is a percentage added to the value, e.g. 100 with Markup
    /// 20 is saved as 120.
    /// </summary>
    private record Col(string Source, D Destination, decimal Markup = 0);

    /// <summary>
    /// Keeps the prefix, the hyphen and the first 12 hex digits of the GUID. For example, "sku"
    /// (length 3) yields 16 characters, "sku-" plus 12 hex digits.
    /// </summary>
    private static string Unique(string prefix) => $"{prefix}-{Guid.NewGuid():N}"[..(prefix.Length + 13)];

    /// <summary>A CSV template reading its own folder (";", header skipped, key SKU, decimal comma), changed by <paramref name="set"/>.</summary>
    private async Task<UpdateTemplate> TemplateAsync(Action<UpdateTemplate> set, params Col[] columns)
    {
        // Every template gets a new directory under the host root, so a run only ever sees the
        // single file its test writes there.
        var template = new UpdateTemplate
        {
            Name = Unique("import"),
            ImportFileType = ImportFileType.CSV,
            FileSource = FileSource.Folder,
            FileFolder = Directory.CreateDirectory(Path.Combine(host.RootPath, Unique("files"))).FullName,
            ColumnDelimiter = ";",
            FieldEnclosure = "\"",
            SkipFirstLine = true,
            ProductKey = ProductKey.Sku,
            DecimalDelimiter = DecimalDelimiter.Comma
        };
        // The callback runs before the insert, so the tests' changes (file type, key, filters,
        // encoding) are stored with the template.
        set?.Invoke(template);
        await host.InsertAsync(template);
        // Mappings are inserted after the template because they need its generated Id.
        foreach (var column in columns)
            await host.InsertAsync(new UpdateColumn { ImportTemplateId = template.Id, ColumnSource = column.Source, ColumnDestinationId = (int)column.Destination, PriceMarkup = column.Markup });
        return template;
    }

    /// <summary>Writes the file into the template's folder, presses the edit page's run button and returns the report the run saved.</summary>
    private async Task<UpdateReport> RunAsync(UpdateTemplate template, string fileName, byte[] content, bool fake = false)
    {
        // The count taken before the run lets the assertion below prove that the run saved exactly
        // one new report for this template.
        var before = (await host.AllAsync<UpdateReport>()).Count(r => r.ImportTemplateId == template.Id);
        await File.WriteAllBytesAsync(Path.Combine(template.FileFolder, fileName), content);
        await host.RunTemplateAsync(template.Id, fake);
        var reports = (await host.AllAsync<UpdateReport>()).Where(r => r.ImportTemplateId == template.Id).OrderBy(r => r.Id).ToList();
        Assert.Equal(before + 1, reports.Count);
        // Reports are ordered by Id, so the last one is the report of this run.
        return reports[^1];
    }

    /// <summary>
    /// Encoding.UTF8.GetBytes writes no byte order mark, so text files from this overload are
    /// BOM-less UTF-8.
    /// </summary>
    private Task<UpdateReport> RunAsync(UpdateTemplate template, string fileName, string text, bool fake = false) =>
        RunAsync(template, fileName, Encoding.UTF8.GetBytes(text), fake);

    private Task<Product> ProductAsync(Action<Product> set = null)
    {
        // Every product starts at price 10, and several tests assert 10 to show that a row did not
        // touch that product.
        var product = new Product { Name = Unique("product"), Sku = Unique("sku"), Price = 10, Published = true };
        set?.Invoke(product);
        return host.InsertAsync(product);
    }

    [Fact]
    public async Task CsvReadsEnclosedFieldsByHeaderNameWithDecimalComma()
    {
        var first = await ProductAsync();
        var second = await ProductAsync();
        // The mappings say "SKU" and "Price" while the header is lower case and in a different
        // order, so columns must be matched by name without regard to case.
        var template = await TemplateAsync(null, new Col("SKU", D.Key), new Col("Price", D.Price));

        // The first field holds the delimiter inside quotes, the second uses a doubled quote as an
        // escaped quote, and the price and SKU are quoted too; lines end in CRLF.
        var report = await RunAsync(template, "prices.csv", $"name;price;sku\r\n\"Cup; blue\";12,50;{first.Sku}\r\n\"Plate \"\"big\"\"\";\"7,25\";\"{second.Sku}\"\r\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        // The header line is skipped, so two data lines give "Rows read: 2".
        Assert.Contains("Rows read: 2", report.FullMessage);
        Assert.Contains("Products updated: 2", report.FullMessage);
        Assert.Equal(12.50m, (await host.ReloadAsync(first)).Price);
        Assert.Equal(7.25m, (await host.ReloadAsync(second)).Price);
    }

    [Fact]
    public async Task TxtReadsTabDelimitedColumnsByNumberWithOwnEnclosureAndNoHeader()
    {
        var product = await ProductAsync();
        var template = await TemplateAsync(t =>
        {
            t.ImportFileType = ImportFileType.TXT;
            // A verbatim backslash followed by t, not a tab character; the test expects the import
            // to treat it as a tab.
            t.ColumnDelimiter = @"\t";
            t.FieldEnclosure = "'";
            t.SkipFirstLine = false;
        }, new Col("0", D.Key), new Col("2", D.Price), new Col("3", D.Stock));

        // With ' as the enclosure, the tab inside 'Mug\twith tab' stays in field 1, so field 2 is
        // 3,5 and field 3 is 6. The trailing empty line must not count as a row or raise an error.
        var report = await RunAsync(template, "stock.txt", $"'{product.Sku}'\t'Mug\twith tab'\t3,5\t6\n\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        Assert.Contains("Products updated: 1", report.FullMessage);
        product = await host.ReloadAsync(product);
        // 3,5 with a decimal comma becomes 3.5; stock comes from column number 3.
        Assert.Equal((3.5m, 6), (product.Price, product.StockQuantity));
    }

    [Fact]
    public async Task CsvHeaderNamesAreReadInEveryEncoding()
    {
        // Code pages 1251 and 28597 are only available on .NET after this provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // The cases cover BOM-less UTF-8 under Auto, UTF-8 with a BOM, two single-byte code pages,
        // and little-endian UTF-16 without a BOM. The non-ASCII header names only match if the
        // bytes are decoded with the right encoding.
        var cases = new (EncodingAdjustment Setting, Encoding Writer, string Key, string Price)[]
        {
            (EncodingAdjustment.Auto, new UTF8Encoding(false), "артикул", "цена"),
            (EncodingAdjustment.UTF8, new UTF8Encoding(true), "código", "preço"),
            (EncodingAdjustment.Windows1251, Encoding.GetEncoding(1251), "артикул", "цена"),
            (EncodingAdjustment.ISO88597, Encoding.GetEncoding(28597), "κωδικός", "τιμή"),
            (EncodingAdjustment.Unicode, new UnicodeEncoding(false, false), "артикул", "цена"),
        };
        foreach (var (setting, writer, key, price) in cases)
        {
            var product = await ProductAsync();
            // Each case gets its own product and template, so a failing encoding cannot be hidden
            // by an earlier case's update.
            var template = await TemplateAsync(t => t.Encoding = setting, new Col(key, D.Key), new Col(price, D.Price));

            // GetPreamble is empty for the encodings built without a BOM and for the code pages,
            // so only the UTF-8 BOM case actually starts with marker bytes.
            var report = await RunAsync(template, "prices.csv", [.. writer.GetPreamble(), .. writer.GetBytes($"{key};{price}\n{product.Sku};21,5\n")]);

            // The message names the failing encoding and includes the report text.
            Assert.True(report.ReportLevel == ReportLevel.Success, $"{setting}: {report.FullMessage}");
            Assert.Equal(21.5m, (await host.ReloadAsync(product)).Price);
        }
    }

    [Fact]
    public async Task XlsxReadsTheFirstSheetByHeaderName()
    {
        var first = await ProductAsync();
        var second = await ProductAsync();
        var template = await TemplateAsync(t =>
        {
            t.ImportFileType = ImportFileType.XLSX;
            // With a dot as the decimal delimiter, the text cell "1,208.5" is expected to read as
            // 1208.5, the comma being a thousands separator.
            t.DecimalDelimiter = DecimalDelimiter.Dot;
        }, new Col("Sku", D.Key), new Col("Price", D.Price), new Col("Stock", D.Stock));

        using var workbook = new XLWorkbook();
        // The workbook has only this sheet, so it is the first sheet.
        var sheet = workbook.AddWorksheet("Products");
        sheet.Cell(1, 1).Value = "Sku";
        sheet.Cell(1, 2).Value = "Price";
        sheet.Cell(1, 3).Value = "Stock";
        sheet.Cell(2, 1).Value = first.Sku;
        // A numeric cell, unlike the text cell in row 3, so both cell kinds go through price
        // parsing.
        sheet.Cell(2, 2).Value = 19.99;
        sheet.Cell(2, 3).Value = 4;
        sheet.Cell(3, 1).Value = second.Sku;
        sheet.Cell(3, 2).Value = "1,208.5";
        sheet.Cell(3, 3).Value = 0;
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);

        var report = await RunAsync(template, "products.xlsx", stream.ToArray());

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        Assert.Contains("Products updated: 2", report.FullMessage);
        first = await host.ReloadAsync(first);
        second = await host.ReloadAsync(second);
        Assert.Equal((19.99m, 4, 1208.5m), (first.Price, first.StockQuantity, second.Price));
    }

    [Fact]
    public async Task XmlReadsRowsUnderTheKeysPathAndLevelTwoSubElements()
    {
        var first = await ProductAsync();
        var second = await ProductAsync();
        // Each path names the element under which a row's value is found. The price mapping adds a
        // 10 percent markup, and the stock path carries an @lvl-2 segment for the quantity nested
        // inside stock.
        var template = await TemplateAsync(t => t.ImportFileType = ImportFileType.XML,
            new Col("/catalog/products/product/sku", D.Key),
            new Col("/catalog/products/product/price", D.Price, 10),
            new Col("/catalog/products/product/stock/@lvl-2/quantity", D.Stock));

        // The raw string strips the indentation up to the closing quotes, so the XML declaration
        // starts at the very beginning of the file.
        var report = await RunAsync(template, "catalog.xml", $"""
            <?xml version="1.0" encoding="utf-8"?>
            <catalog>
              <products>
                <product><sku>{first.Sku}</sku><price>12,5</price><stock><quantity>7</quantity></stock></product>
                <product><sku>{second.Sku}</sku><price>30</price></product>
              </products>
            </catalog>
            """);

        Assert.True(report.ReportLevel == ReportLevel.Success, report.FullMessage);
        Assert.Contains("Products updated: 2", report.FullMessage);
        first = await host.ReloadAsync(first);
        // 12,5 plus 10 percent is 13.75; for the second product, 30 plus 10 percent is 33. The
        // second product has no stock element, so only its price is checked.
        Assert.Equal((13.75m, 7), (first.Price, first.StockQuantity));
        Assert.Equal(33m, (await host.ReloadAsync(second)).Price);
    }

    [Fact]
    public async Task KeysIdSkuGtinMpnFindProductsOnlyWithinTheTemplatesWarehouseVendorAndManufacturer()
    {
        var warehouse = await host.InsertAsync(new Warehouse { Name = Unique("warehouse") });
        var vendor = await host.InsertAsync(new Vendor { Name = Unique("vendor") });
        var manufacturer = await host.InsertAsync(new Manufacturer { Name = Unique("manufacturer") });
        var (gtin, mpn) = (Unique("gtin"), Unique("mpn"));

        var byId = await ProductAsync();
        // Adding 1000 gives an id different from the template's warehouse or vendor, so these
        // products match the key but not the filter.
        var inOtherWarehouse = await ProductAsync(p => p.WarehouseId = warehouse.Id + 1000);
        var inWarehouse = await ProductAsync(p => p.WarehouseId = warehouse.Id);
        // Both vendor products share one GTIN, and both manufacturer products share one MPN, so
        // only the template's vendor or manufacturer filter can tell them apart.
        var ofOtherVendor = await ProductAsync(p => (p.Gtin, p.VendorId) = (gtin, vendor.Id + 1000));
        var ofVendor = await ProductAsync(p => (p.Gtin, p.VendorId) = (gtin, vendor.Id));
        var withoutManufacturer = await ProductAsync(p => p.ManufacturerPartNumber = mpn);
        var ofManufacturer = await ProductAsync(p => p.ManufacturerPartNumber = mpn);
        await host.InsertAsync(new ProductManufacturer { ProductId = ofManufacturer.Id, ManufacturerId = manufacturer.Id });

        // Each run uses its own template and key kind. The SKU run lists the other-warehouse
        // product first, yet "Products updated: 1" must still hold.
        var runs = new (Action<UpdateTemplate> Set, string Rows)[]
        {
            (t => t.ProductKey = ProductKey.Id, $"{byId.Id};1"),
            (t => (t.ProductKey, t.WarehouseId) = (ProductKey.Sku, warehouse.Id), $"{inOtherWarehouse.Sku};2\n{inWarehouse.Sku};2"),
            (t => (t.ProductKey, t.VendorId) = (ProductKey.Gtin, vendor.Id), $"{gtin};3"),
            (t => (t.ProductKey, t.ManufacturerId) = (ProductKey.ManufacturerPartNumber, manufacturer.Id), $"{mpn};4"),
        };
        foreach (var (set, rows) in runs)
        {
            var template = await TemplateAsync(set, new Col("key", D.Key), new Col("price", D.Price));
            var report = await RunAsync(template, "keys.csv", $"key;price\n{rows}\n");
            Assert.Equal(ReportLevel.Success, report.ReportLevel);
            Assert.Contains("Products updated: 1", report.FullMessage);
        }

        // The expected order is byId, inOtherWarehouse, inWarehouse, ofOtherVendor, ofVendor,
        // withoutManufacturer, ofManufacturer. Every filtered-out product keeps the default price
        // 10.
        Assert.Equal([1m, 10m, 2m, 10m, 3m, 10m, 4m], [
            (await host.ReloadAsync(byId)).Price, (await host.ReloadAsync(inOtherWarehouse)).Price, (await host.ReloadAsync(inWarehouse)).Price,
            (await host.ReloadAsync(ofOtherVendor)).Price, (await host.ReloadAsync(ofVendor)).Price,
            (await host.ReloadAsync(withoutManufacturer)).Price, (await host.ReloadAsync(ofManufacturer)).Price]);
    }

    [Fact]
    public async Task PricesOldPriceCostAndBasePriceAmountsTakeTheirMarkups()
    {
        var product = await ProductAsync();
        var template = await TemplateAsync(null, new Col("sku", D.Key), new Col("price", D.Price, 20), new Col("old", D.OldPrice),
            new Col("cost", D.ProductCost, 10), new Col("amount", D.BasepriceAmount, 50), new Col("base", D.BasepriceBaseAmount));

        var report = await RunAsync(template, "prices.csv", $"sku;price;old;cost;amount;base\n{product.Sku};100;130,5;50;2;1\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        product = await host.ReloadAsync(product);
        // Price 100 plus 20 percent is 120; old price 130,5 has no markup; cost 50 plus 10 percent
        // is 55; amount 2 plus 50 percent is 3; base amount 1 is unchanged.
        Assert.Equal((120m, 130.5m, 55m, 3m, 1m), (product.Price, product.OldPrice, product.ProductCost, product.BasepriceAmount, product.BasepriceBaseAmount));
    }

    [Fact]
    public async Task StockWritesHistoryAppliesLowStockActivityAndQueuesBackInStockMailsOnlyWhenEnabled()
    {
        // Builds a product setup with managed stock, minimum stock 2 and back-in-stock
        // subscriptions allowed, so a new quantity of 1 falls below the minimum.
        Action<Product> stocked(int quantity, LowStockActivity activity = LowStockActivity.Nothing) => p =>
        {
            (p.ManageInventoryMethod, p.StockQuantity, p.MinStockQuantity, p.LowStockActivity) = (ManageInventoryMethod.ManageStock, quantity, 2, activity);
            p.AllowBackInStockSubscriptions = true;
        };
        var toUnpublish = await ProductAsync(stocked(10, LowStockActivity.Unpublish));
        var toDisable = await ProductAsync(stocked(10, LowStockActivity.DisableBuyButton));
        var backWhileOff = await ProductAsync(stocked(0));
        var backWhileOn = await ProductAsync(stocked(0));
        var customers = new List<Customer>();
        // backWhileOn appears twice, so customers[0] subscribes to backWhileOff while customers[1]
        // and customers[2] subscribe to backWhileOn.
        foreach (var product in new[] { backWhileOff, backWhileOn, backWhileOn })
        {
            customers.Add(await host.InsertAsync(new Customer { Email = Unique("customer") + "@example.com", Active = true }));
            await host.InsertAsync(new BackInStockSubscription { ProductId = product.Id, CustomerId = customers[^1].Id, CreatedOnUtc = DateTime.UtcNow });
        }

        var template = await TemplateAsync(null, new Col("sku", D.Key), new Col("stock", D.Stock));
        // This run uses the setting as it is stored, and the later assertion that customers[0]
        // gets no mail expects notifications to be off here.
        var report = await RunAsync(template, "stock.csv", $"sku;stock\n{toUnpublish.Sku};1\n{toDisable.Sku};1\n{backWhileOff.Sku};5\n");
        Assert.Equal(ReportLevel.Success, report.ReportLevel);

        // The setting is switched on only for the second run and restored in finally, so other
        // tests in the shared host see the value they had before.
        var previous = await SetBackInStockNotificationsAsync(true);
        try
        {
            report = await RunAsync(template, "stock.csv", $"sku;stock\n{backWhileOn.Sku};5\n");
            Assert.Equal(ReportLevel.Success, report.ReportLevel);
        }
        finally
        {
            await SetBackInStockNotificationsAsync(previous);
        }

        toUnpublish = await host.ReloadAsync(toUnpublish);
        toDisable = await host.ReloadAsync(toDisable);
        Assert.Equal((1, false), (toUnpublish.StockQuantity, toUnpublish.Published));
        // DisableBuyButton disables both the buy and wishlist buttons but leaves the product
        // published, while Unpublish hides it.
        Assert.Equal((1, true, true, true), (toDisable.StockQuantity, toDisable.DisableBuyButton, toDisable.DisableWishlistButton, toDisable.Published));
        var history = (await host.AllAsync<StockQuantityHistory>()).ToLookup(h => h.ProductId);
        // Going from 10 to 1 is recorded as an adjustment of -9 with a resulting quantity of 1;
        // backWhileOn goes from 0 to 5, which is +5.
        Assert.Equal((-9, 1), (history[toUnpublish.Id].Single().QuantityAdjustment, history[toUnpublish.Id].Single().StockQuantity));
        Assert.Equal((5, 5), (history[backWhileOn.Id].Single().QuantityAdjustment, history[backWhileOn.Id].Single().StockQuantity));

        var mailedTo = (await host.AllAsync<QueuedEmail>()).Select(m => m.To).ToList();
        Assert.DoesNotContain(customers[0].Email, mailedTo);
        // Assert.Single with a value requires exactly one mail to that address, so duplicate mails
        // would fail.
        Assert.Single(mailedTo, customers[1].Email);
        Assert.Single(mailedTo, customers[2].Email);
    }

    /// <summary>Saves the setting and returns its previous value.</summary>
    private Task<bool> SetBackInStockNotificationsAsync(bool on) => host.WithServicesAsync(async sp =>
    {
        // The settings are loaded through the host's service provider, so the change is stored
        // where the import reads it.
        var settingService = sp.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<AutomaticUpdatesSettings>();
        var previous = settings.SendBackInStockNotifications;
        settings.SendBackInStockNotifications = on;
        await settingService.SaveSettingAsync(settings);
        return previous;
    });

    [Fact]
    public async Task MultipleWarehousesUpdateOrAddTheRowsWarehouseWithReservedQuantity()
    {
        var first = await host.InsertAsync(new Warehouse { Name = Unique("warehouse") });
        var second = await host.InsertAsync(new Warehouse { Name = Unique("warehouse") });
        // The product keeps per-warehouse stock, and the first warehouse already holds 2 units, so
        // the first row updates that record while the second row must add one.
        var product = await ProductAsync(p => (p.ManageInventoryMethod, p.UseMultipleWarehouses) = (ManageInventoryMethod.ManageStock, true));
        await host.InsertAsync(new ProductWarehouseInventory { ProductId = product.Id, WarehouseId = first.Id, StockQuantity = 2 });
        var template = await TemplateAsync(null, new Col("sku", D.Key), new Col("warehouse", D.WarehouseId), new Col("stock", D.Stock), new Col("reserved", D.WarehouseReservedQuantity));

        // Both rows key the same product; each counts toward "Products updated: 2".
        var report = await RunAsync(template, "stock.csv", $"sku;warehouse;stock;reserved\n{product.Sku};{first.Id};8;1\n{product.Sku};{second.Id};4;3\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        Assert.Contains("Products updated: 2", report.FullMessage);
        var inventory = (await host.AllAsync<ProductWarehouseInventory>()).Where(w => w.ProductId == product.Id).OrderBy(w => w.WarehouseId);
        Assert.Equal([(first.Id, 8, 1), (second.Id, 4, 3)], inventory.Select(w => (w.WarehouseId, w.StockQuantity, w.ReservedQuantity)));
        var history = (await host.AllAsync<StockQuantityHistory>()).Where(h => h.ProductId == product.Id).OrderBy(h => h.Id);
        // History for the first warehouse goes from 2 to 8, an adjustment of 6; the new second
        // warehouse starts from 0, giving 4 and 4. The null-coalescing lets the nullable
        // WarehouseId be compared as a plain tuple.
        Assert.Equal([(first.Id, 6, 8), (second.Id, 4, 4)], history.Select(h => (h.WarehouseId ?? 0, h.QuantityAdjustment, h.StockQuantity)));
    }

    [Fact]
    public async Task TierPricesAreAddedAfterTheOldOnesAreRemoved()
    {
        var product = await ProductAsync();
        // The template removes tier prices, so this quantity-10 tier must be absent afterwards.
        var old = await host.InsertAsync(new TierPrice { ProductId = product.Id, Quantity = 10, Price = 9 });
        var administrators = (await host.AllAsync<CustomerRole>()).Single(r => r.SystemName == NopCustomerDefaults.AdministratorsRoleName);
        var template = await TemplateAsync(t => t.RemoveTierPrices = true, new Col("sku", D.Key), new Col("qty", D.TierPrice_Quantity),
            new Col("price", D.TierPrice_Price, 10), new Col("role", D.TierPrice_CustomerRoleId), new Col("from", D.TierPrice_StartDateTimeUtc));

        // The role column holds the role's system name, which must be saved as the role id. The
        // second row leaves role and start date empty, which must be saved as null.
        var report = await RunAsync(template, "tiers.csv",
            $"sku;qty;price;role;from\n{product.Sku};5;8,50;{administrators.SystemName};2030-01-02 03:04:05\n{product.Sku};20;7;;\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        var tiers = (await host.AllAsync<TierPrice>()).Where(t => t.ProductId == product.Id).OrderBy(t => t.Quantity);
        // 8,50 plus 10 percent is 9.35 and 7 plus 10 percent is 7.7.
        Assert.Equal([(5, 9.35m, (int?)administrators.Id, (DateTime?)new DateTime(2030, 1, 2, 3, 4, 5)), (20, 7.7m, null, null)],
            tiers.Select(t => (t.Quantity, t.Price, t.CustomerRoleId, t.StartDateTimeUtc)));
    }

    [Fact]
    public async Task AttributeCombinationsTakeStockAndOverriddenPrice()
    {
        // With stock managed by attributes, the SKUs in the file match combinations rather than
        // the product itself.
        var product = await ProductAsync(p => p.ManageInventoryMethod = ManageInventoryMethod.ManageStockByAttributes);
        var first = await host.InsertAsync(new ProductAttributeCombination { ProductId = product.Id, Sku = Unique("combination") });
        var second = await host.InsertAsync(new ProductAttributeCombination { ProductId = product.Id, Sku = Unique("combination"), StockQuantity = 5, OverriddenPrice = 9 });
        var template = await TemplateAsync(null, new Col("sku", D.Key), new Col("stock", D.Stock), new Col("price", D.OverriddenPrice));

        // The second row keeps stock at 5 and leaves the price empty, which must clear the
        // overridden price of 9.
        var report = await RunAsync(template, "combinations.csv", $"sku;stock;price\n{first.Sku};7;12,5\n{second.Sku};5;\n");

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        Assert.Contains("Products updated: 2", report.FullMessage);
        first = await host.ReloadAsync(first);
        second = await host.ReloadAsync(second);
        Assert.Equal((7, 12.5m, 5, (decimal?)null), (first.StockQuantity, first.OverriddenPrice, second.StockQuantity, second.OverriddenPrice));
        // Only the first combination's stock changes, from 0 to 7, so a single history entry is
        // expected; it is tied to the combination id.
        var history = Assert.Single(await host.AllAsync<StockQuantityHistory>(), h => h.ProductId == product.Id);
        Assert.Equal((first.Id, 7, 7), (history.CombinationId ?? 0, history.QuantityAdjustment, history.StockQuantity));
    }

    [Fact]
    public async Task TestModeReadsAndReportsRowsWithoutChangingProducts()
    {
        var product = await ProductAsync(p => p.StockQuantity = 3);
        var template = await TemplateAsync(null, new Col("sku", D.Key), new Col("price", D.Price), new Col("stock", D.Stock));

        // In test mode the file is still read and reported, but the product's price 10 and stock 3
        // must stay unchanged.
        var report = await RunAsync(template, "prices.csv", $"sku;price;stock\n{product.Sku};99;50\n", fake: true);

        Assert.Equal(ReportLevel.Success, report.ReportLevel);
        Assert.Contains("Rows read: 1", report.FullMessage);
        Assert.Contains("Test mode: products were not updated", report.FullMessage);
        product = await host.ReloadAsync(product);
        Assert.Equal((10m, 3), (product.Price, product.StockQuantity));
    }

    [Fact]
    public async Task MissingKeyMappingUnknownHeaderAndEmptyFileAreReported()
    {
        // Only a price mapping is given, so the key mapping the template's SKU key needs is
        // missing.
        var noKey = await TemplateAsync(null, new Col("price", D.Price));
        var report = await RunAsync(noKey, "prices.csv", "sku;price\nA;1\n");
        Assert.Equal(ReportLevel.Error, report.ReportLevel);
        Assert.Contains($"Required mapping column 'SKU' in the template: {noKey.Name} was not found!", report.FullMessage);

        // The key is mapped to header "code", which the file's header does not have.
        var unknownHeader = await TemplateAsync(null, new Col("code", D.Key), new Col("price", D.Price));
        report = await RunAsync(unknownHeader, "prices.csv", "sku;price\nA;1\n");
        Assert.Equal(ReportLevel.Error, report.ReportLevel);
        Assert.Contains($"Column 'code' was not found in the file {Path.Combine(unknownHeader.FileFolder, "prices.csv")}", report.FullMessage);

        var empty = await TemplateAsync(null, new Col("sku", D.Key), new Col("price", D.Price));
        // A zero-byte file is reported as a warning, not an error.
        report = await RunAsync(empty, "prices.csv", []);
        Assert.Equal(ReportLevel.Warning, report.ReportLevel);
        Assert.Contains($"{Path.Combine(empty.FileFolder, "prices.csv")} was empty", report.FullMessage);
    }

    [Fact]
    public async Task BadNumbersAndUnknownKeysAreReportedWhileGoodRowsUpdate()
    {
        var good = await ProductAsync();
        var badPrice = await ProductAsync();
        var template = await TemplateAsync(t => t.ProductKey = ProductKey.Id, new Col("id", D.Key), new Col("price", D.Price));

        // The rows hold an unparsable price, a good row, a key that is not an integer, and an id
        // that matches no product.
        var report = await RunAsync(template, "prices.csv", $"id;price\n{badPrice.Id};12x\n{good.Id};5,5\nxyz;1\n999999999;2\n");

        Assert.Equal(ReportLevel.Warning, report.ReportLevel);
        Assert.Contains($"12x file:'{Path.Combine(template.FileFolder, "prices.csv")}' rowNumber:2 column:'Price' is not a valid number", report.FullMessage);
        // Three rows are counted although the file has four data lines, and the "Row 2" in the key
        // message and the "rowNumber:2" in the number message are counted differently; both texts
        // are asserted exactly as the import writes them.
        Assert.Contains("Rows read: 3", report.FullMessage);
        Assert.Contains("Row 2: Can not find product with product key xyz, can not parse to integer", report.FullMessage);
        Assert.Contains("Errors: 1, products updated: 1", report.FullMessage);
        // The row with the bad price must leave its product at 10 while the good row still saves
        // 5.5.
        Assert.Equal((5.5m, 10m), ((await host.ReloadAsync(good)).Price, (await host.ReloadAsync(badPrice)).Price));

        // Singleline lets . match line breaks, and the lazy group stops at the first closing pre
        // tag.
        var lastReport = Regex.Match(await host.Client.GetStringAsync($"/Admin/AutomaticUpdates/Edit/{template.Id}"),
            "<pre id=\"last-report\">(.*?)</pre>", RegexOptions.Singleline).Groups[1].Value;
        // Line breaks in the report must reach the page as real br tags, not as HTML-encoded text.
        Assert.Contains("is not a valid number<br />", lastReport);
        Assert.DoesNotContain("&lt;", lastReport);
    }
}
