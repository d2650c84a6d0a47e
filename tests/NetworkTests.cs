/*
 * Checks how LannoNix behaves when its site is unreachable or silent by pointing the process-wide
 * default web proxy at a loopback port. Each test builds an instance without its constructor,
 * fills the private fields the request code needs through reflection, and calls the private Update
 * and Send thread bodies the same way.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace LannoNix.Tests {
    public class NetworkTests {
        // Объект без конструктора (BitmapImage из WPF здесь нет), поля для запросов задаются как в конструкторе
        static LannoNix Chat( ) {
            // Makes code-page encodings available to the code under test.
            Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
            LannoNix chat = ( LannoNix ) RuntimeHelpers.GetUninitializedObject( typeof( LannoNix ) );
            Set( chat, "cookies", new CookieContainer( ) );
            Set( chat, "rnd", new Random( ) );
            Set( chat, "userInfoList", new List< UserInfo >( ) );
            chat.messageList = new List< ChatMessage >( );
            return chat;
        }

        static void Set( LannoNix chat, string field, object value ) {
            // GetField returns null for an unknown name, so a renamed field fails the test here
            // with NullReferenceException.
            typeof( LannoNix ).GetField( field, BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( chat, value );
        }

        // Тело потока обновления или отправки
        static void Run( LannoNix chat, string method, object data ) {
            // Any exception thrown inside the method reaches the test wrapped in
            // TargetInvocationException, so a throw fails the test.
            typeof( LannoNix ).GetMethod( method, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( chat, new[] { data } );
        }

        [Fact]
        public void SiteDown_LoginFailsAndThreadsDoNotThrow( ) {
            // Port 0 lets the system pick a free port. The listener is stopped right after, so the
            // proxy points at a port nobody listens on and connections are refused.
            TcpListener closed = new TcpListener( IPAddress.Loopback, 0 );
            closed.Start( );
            WebRequest.DefaultWebProxy = new WebProxy( "http://127.0.0.1:" + ( ( IPEndPoint ) closed.LocalEndpoint ).Port );
            closed.Stop( );
            LannoNix chat = Chat( );

            Assert.False( chat.Login( "Лорва", "пароль1" ) );
            Run( chat, "Update", null );
            Run( chat, "Send", "текст" );
            // Neither failed request may add anything to the list.
            Assert.Empty( chat.messageList );
        }

        [Fact]
        public void Update_LeavesListFreeWhileDownloading( ) {
            // Сервер принимает соединение и молчит
            TcpListener silent = new TcpListener( IPAddress.Loopback, 0 );
            silent.Start( );
            WebRequest.DefaultWebProxy = new WebProxy( "http://127.0.0.1:" + ( ( IPEndPoint ) silent.LocalEndpoint ).Port );
            LannoNix chat = Chat( );
            Thread update = new Thread( f => Run( chat, "Update", null ) ) { IsBackground = true };
            update.Start( );
            // Polls up to 100 times at 50 ms, about 5 seconds, until the update thread's
            // connection is pending, so it is then stuck waiting on the silent server.
            for( int i = 0; i < 100 && !silent.Pending( ); i++ ) Thread.Sleep( 50 );

            // TryEnter without a timeout fails at once if the update thread holds the list's lock
            // during the stalled download.
            bool free = Monitor.TryEnter( chat.messageList );
            if( free ) Monitor.Exit( chat.messageList );
            silent.Stop( );
            Assert.True( free );
        }
    }
}
