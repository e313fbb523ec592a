/*
 * Rewrites a C# style if/else snippet as an IIF(condition,trueValue,elseValue) expression. Convert
 * uses the regex only to find the condition. It then calls getStatement twice, which counts braces
 * from the end of the condition to cut out each branch body. A branch that matches the pattern
 * again is converted recursively; otherwise it is trimmed. Input that does not match is returned
 * unchanged.
 */
using System;
using System.Collections;

using System.Collections.Generic;

namespace RegexFun {
    /// <summary>
    /// 把 if/else 写法转换为 IIF 表达式
    /// </summary>
    public class RegexClass1 {
        //匹配if else结构
        static readonly System.Text.RegularExpressions.Regex _FormatChecker = new System.Text.RegularExpressions.Regex(@"if\s*\(\s*(?<Condition>[\s\S]+?)\s*\)\s*\{(?<Block>[\s\S]+)\}\s*else\s*\{(?<ElseBlock>[\s\S]+?)\}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// 标准化写法：只支持刚写的C#的写法：if(sh==null||sh.gatherState != "S") {{$EMPTY(sh.ed)}} else { sh.ed }
        /// </summary>
        /// <param name="input">标准化写法：只支持刚写的C#的写法：if(sh==null||sh.gatherState != "S") {{$EMPTY(sh.ed)}} else { sh.ed }</param>
        public static string Convert(string input) {
            return Convert(input, 0);
        }

        /// <summary>
        /// times is the recursion depth. It is incremented on each nested branch, and passing 100
        /// throws.
        /// </summary>
        public static string Convert(string input, int times) {
            if(times > 100) { //递归层数超出
                throw new Exception("嵌套层数超过一百"); //报错
            }
            System.Text.RegularExpressions.Match match = _FormatChecker.Match(input);
            if(!match.Success) //如果表达式不可解析
            {
                return input; //返回入参表达式
            }
            var condition = match.Groups["Condition"].Value.Trim(); //捕捉到条件，移除前后空格

            //这里是手动解析
            var ifRightIndex = match.Groups["Condition"].Index + match.Groups["Condition"].Length;

            // The scan starts where the condition ends, so the first '{' found opens the true
            // branch. The regex Block and ElseBlock groups are not used here.
            var trueStatement = getStatement(input, ref ifRightIndex); //取一个支表达式
            // getStatement leaves the index on the true branch's closing '}'. Stepping past it
            // lets the next scan reach the else branch's '{'.
            ifRightIndex++;
            var elseStatement = getStatement(input, ref ifRightIndex); //取另一个支表达式
            // For example, "if(a){ if(b){x}else{y} } else { z }" gives the true body "
            // if(b){x}else{y} ", which converts to IIF(b,x,y). The whole result is
            // IIF(a,IIF(b,x,y),z).
            var trueMatch = _FormatChecker.Match(trueStatement); //捕捉到一个支表达式
            var elseMatch = _FormatChecker.Match(elseStatement); //捕捉到另一个支表达式
            return string.Format("IIF({0},{1},{2})", //换一种表达式写法IIF({0},{1},{2})
                condition,
                (trueMatch.Success ? Convert(trueStatement, times + 1) : trueStatement.Trim()), //嵌套时递归转换
                (elseMatch.Success ? Convert(elseStatement, times + 1) : elseStatement.Trim())  //嵌套时递归转换
            );
        }

        /// <summary>
        /// 从位置 i 开始取下一对{}中的内容
        /// </summary>
        static string getStatement(string input, ref int i)
        {
            int left = i;
            int right = i;
            Stack<char> stack = new Stack<char>();//创建一个堆栈，记录括号的顺序
            while(i < input.Length) //在入参还没结束的话...
            {
                if(input[i] == '{') {
                    stack.Push(input[i]);
                    left = ++i;
                    break;
                }
                i++;
            }
            // The count is 1 only when an opening brace was found.
            if(stack.Count == 1)
            {
                while(i < input.Length)
                {
                    if(input[i] == '{') {
                        stack.Push(input[i]);
                    } else if(input[i] == '}') //如果检测到一对{}则消耗掉，只剩最外层时就是封闭的结尾
                    {
                        // A '}' with only the outer brace on the stack ends the block. A deeper
                        // '}' pops one nesting level instead.
                        if(stack.Count == 1) {
                            right = i; //得到最外层的}
                            break;
                        }
                        stack.Pop();
                    }
                    i++;
                }
                // An empty body "{}" leaves left equal to right, so the whole input is returned.
                if(left >= right)
                {
                    return input;
                }
                return input.Substring(left, right - left);
            }
            return input;
        }
    }
}
