/*
 * Exercises MineZoController directly against the database: add, read, update, delete, search
 * indexing and export/import as XML. Each test draws fresh random module ids, so items left by
 * earlier runs or by other tests seldom share a module. The assertions rely on items coming back
 * in insertion order.
 */
using System;
using System.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Search;
using Obdanor.Modules.MineZo;
using Xunit;

namespace MineZo.Tests
{
    /// <summary>The business controller as DNN calls it, on the MariaDB database that run.sh prepares.</summary>
    public class MineZoControllerTests
    {
        readonly MineZoController controller = new MineZoController();
        static readonly Random random = new Random();

        static int NewModule()
        {
            // Random is not thread-safe and tests may run in parallel, so the shared instance is
            // locked. Next's upper bound is exclusive, so ids run from one million to int.MaxValue
            // - 1.
            lock (random) return random.Next(1000000, int.MaxValue);
        }

        void Add(int moduleId, string content)
        {
            // Every item is created by user 7, which the read-back checks.
            controller.AddMineZo(new MineZoInfo { ModuleId = moduleId, Content = content, CreatedByUser = 7 });
        }

        [Fact]
        public void Items_are_added_read_updated_and_deleted_within_their_module()
        {
            int module = NewModule(), other = NewModule();
            Add(module, "first");
            Add(module, "second");
            Add(other, "elsewhere");

            MineZoInfo first = controller.GetMineZos(module).First();
            Assert.Equal(new[] { "first", "second" }, controller.GetMineZos(module).Select(i => i.Content));
            Assert.Equal(7, first.CreatedByUser);
            Assert.InRange(first.CreatedDate, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
            // Lookups go by module and item id together, so the right id under the wrong module
            // gives null.
            Assert.Null(controller.GetMineZo(other, first.ItemId));

            first.Content = "changed";
            controller.UpdateMineZo(first);
            Assert.Equal("changed", controller.GetMineZo(module, first.ItemId).Content);

            // Deleting under the other module leaves the item; only the matching module removes
            // it.
            controller.DeleteMineZo(other, first.ItemId);
            controller.DeleteMineZo(module, first.ItemId);
            Assert.Equal(new[] { "second" }, controller.GetMineZos(module).Select(i => i.Content));
            Assert.Equal(new[] { "elsewhere" }, controller.GetMineZos(other).Select(i => i.Content));
        }

        [Fact]
        public void Blank_content_is_neither_added_nor_updated()
        {
            int module = NewModule();
            // Whitespace-only content is refused on add; on update the stored content stays.
            Add(module, "  ");
            Assert.Empty(controller.GetMineZos(module));

            Add(module, "kept");
            MineZoInfo item = controller.GetMineZos(module).Single();
            item.Content = " ";
            controller.UpdateMineZo(item);
            Assert.Equal("kept", controller.GetMineZo(module, item.ItemId).Content);
        }

        [Fact]
        public void GetSearchItems_gives_one_item_per_item_of_the_module()
        {
            int module = NewModule();
            Add(module, "findable");
            MineZoInfo item = controller.GetMineZos(module).Single();

            SearchItemInfo found = controller.GetSearchItems(new ModuleInfo { ModuleID = module, ModuleTitle = "Feeds" }).Single();
            Assert.Equal("Feeds", found.Title);
            Assert.Equal("findable", found.Content);
            Assert.Equal(module, found.ModuleId);
            // For item 42 the search key is "42" and the GUID "ItemId=42".
            Assert.Equal(item.ItemId.ToString(), found.SearchKey);
            Assert.Equal("ItemId=" + item.ItemId, found.GUID);
        }

        [Fact]
        public void ExportModule_gives_the_contents_encoded_or_nothing_for_no_items()
        {
            int module = NewModule();
            // A module with no items exports an empty string, not an empty wrapper.
            Assert.Equal("", controller.ExportModule(module));

            Add(module, "a < b & c");
            Add(module, "two");
            // Content is XML-escaped, so "<" and "&" become entities.
            Assert.Equal("<MineZos><MineZo><content>a &lt; b &amp; c</content></MineZo><MineZo><content>two</content></MineZo></MineZos>",
                controller.ExportModule(module));
        }

        [Fact]
        public void ImportModule_adds_the_exported_items_to_another_module()
        {
            int module = NewModule(), target = NewModule();
            Add(module, "<b>bold</b> & more");
            Add(module, "plain");

            // The import decodes the text back to what was exported and records user 9 as creator.
            controller.ImportModule(target, controller.ExportModule(module), "01.00.00", 9);
            Assert.Equal(new[] { "<b>bold</b> & more", "plain" }, controller.GetMineZos(target).Select(i => i.Content));
            Assert.All(controller.GetMineZos(target), i => Assert.Equal(9, i.CreatedByUser));
        }
    }
}
