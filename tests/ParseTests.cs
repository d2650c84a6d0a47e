/*
 * Checks ParseStringToMsg on lines shaped like ShoutBox.append calls, using an instance made
 * without running its constructor.
 */
using System.Runtime.CompilerServices;
using Xunit;

namespace LannoNix.Tests {
    public class ParseTests {
        // Конструктор LannoNix создаёт BitmapImage из WPF, которого здесь нет: объект берётся без конструктора,
        // правила разбора полей не читают
        static LannoNix Chat( ) {
            return ( LannoNix ) RuntimeHelpers.GetUninitializedObject( typeof( LannoNix ) );
        }

        [Fact]
        public void ParseStringToMsg_ReadsEachField( ) {
            // Once the C# escapes are removed, the name holds a comma inside quotes, and the
            // message holds escaped quotes, an escaped backslash and a bold tag.
            string line = "ShoutBox.append(12,3,\"Вася, мл.\",\"13.12.2026\",\"14:05\",\"Он сказал \\\"<b>да</b>\\\", путь C:\\\\tmp\",true,\"cls\");";

            ChatMessage msg = Chat( ).ParseStringToMsg( line );

            Assert.NotNull( msg );
            Assert.Equal( 12, msg.postId );
            Assert.Equal( 3, msg.uId );
            Assert.Equal( "Вася, мл.", msg.UserName );
            Assert.Equal( "13.12.2026", msg.Date );
            Assert.Equal( "14:05", msg.Time );
            // Expects the escapes to be undone and the tag to be stripped.
            Assert.Equal( "Он сказал \"да\", путь C:\\tmp", msg.Message );
            Assert.True( msg.showDelete );
            Assert.Equal( "cls", msg.className );
        }

        /// <summary>
        /// A bare prefix and a line with seven arguments, which lacks the final class name, must
        /// both yield null.
        /// </summary>
        [Theory]
        [InlineData( "ShoutBox.append(" )]
        [InlineData( "ShoutBox.append(12,3,\"Вася\",\"13.12.2026\",\"14:05\",\"текст\",true);" )]
        public void ParseStringToMsg_RejectsShortLines( string line ) {
            Assert.Null( Chat( ).ParseStringToMsg( line ) );
        }
    }
}
