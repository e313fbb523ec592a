/*
 * Checks that RegexClass1.Convert rewrites if/else blocks, nested ones too, as
 * IIF(condition,then,else), and drops any text before the if.
 */
using RegexFun;
using Xunit;

namespace SatisfyWeb.Tests
{
    public class RegexFunTests
    {
        [Fact]
        public void ConvertTurnsNestedIfElseIntoIif()
        {
            Assert.Equal("IIF(a>1,IIF(b,x,y),z)", RegexClass1.Convert("if(a>1){if(b){x}else{y}}else{z}"));
        }

        [Fact]
        public void ConvertCutsBranchesAfterTheConditionWhenTextPrecedesTheIf()
        {
            Assert.Equal("IIF(a,b,c)", RegexClass1.Convert("prefix{q} if(a){b}else{c}"));
        }
    }
}
