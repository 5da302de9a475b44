using System.Collections.Generic;
using DravoLio;
using Xunit;

namespace SELLEVEX.Tests.Base
{
    public class BindableTreeNodeTests
    {
        // Дерево подразделений (002) обновляет вид по уведомлениям узла
        [Fact]
        public void Node_notifies_only_real_changes()
        {
            var node = new BindableTreeNode<string>("Отдел");
            var changed = new List<string>();
            node.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            node.IsChecked = true;
            node.IsChecked = true;
            node.Caption = "Управление";

            Assert.Equal(new[] { "IsChecked", "Caption" }, changed);
        }
    }
}
