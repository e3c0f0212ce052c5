using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.CustomerControl;
using Xunit;

namespace Cloud.Tests.CustomerControl
{
    public class CustomerControlTests
    {
        [Theory]
        [InlineData(20, 45, 3)]
        [InlineData(20, 40, 2)]
        public void Pager_PageCount_counts_a_partial_page(int size, int count, int pages)
        {
            Pager pager = new Pager(size) { RecorderCount = count };
            Assert.Equal(pages, pager.PageCount);
        }

        [Fact]
        public void Validate_IsHuman_ignores_case_and_surrounding_spaces()
        {
            Validate v = new Validate();
            Assert.Equal(4, v.CaptchaText.Length);
            Assert.True(v.IsHuman("  " + v.CaptchaText.ToUpperInvariant() + " "));
            Assert.False(v.IsHuman(v.CaptchaText.Substring(1)));
            Assert.Throws<NullReferenceException>(() => v.IsHuman(null));
        }
    }
}
