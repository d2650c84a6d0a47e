/*
 * Client for a web forum's shoutbox chat, driven over HTTP with one shared cookie container. Login
 * first loads the site root to collect cookies, then posts the credentials and checks for two
 * login cookies; UpdateMessageList does nothing until that succeeds. Each update polls on a
 * background thread for posts newer than the last seen id, parses each response line into a
 * ChatMessage and attaches a cached UserInfo whose avatar path is scraped from the member's
 * profile page. Sending runs on its own thread. messageList and userInfoList are shared between
 * threads, each guarded by a lock on itself, and lastPostID is written under the messageList lock.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;

using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Markup;
using System.Text.RegularExpressions;


using System.Windows.Media.Imaging;
namespace LannoNix {
    /// <summary>
    /// One shoutbox post as parsed from a response line; ParseStringToMsg and Update fill the
    /// public fields, and the read-only properties expose them for WPF data binding, which binds to
    /// properties rather than fields.
    /// </summary>
    public class ChatMessage {
        public int postId = 0, uId = 0;
        public string uName = "", date = "", time = "", message = "";
        public bool showDelete = false;
        public string className = "";
        public UserInfo userInfo;
        /// <summary>
        /// Each id property formats the int with ToString, so a message whose id failed to parse
        /// shows "0".
        /// </summary>
        public string PostId { get { return postId.ToString(); } }
        public string UserId { get { return uId.ToString(); } }
        public string UserName { get { return uName; } }
        public string Date { get { return date; } }
        public string Time { get { return time; } }
        public string Message { get { return message; } }
        public UserInfo UserInfo { get { return userInfo; } }
        /// <summary>
        /// Reads through userInfo, which Update assigns before adding the message to messageList.
        /// </summary>
        public System.Windows.Media.ImageSource UserAvatar { get { return userInfo.Avatar; } }
        
        /// <summary>
        /// Every parameter is optional, so ParseStringToMsg can create an empty message and fill
        /// its fields afterwards.
        /// </summary>
        public ChatMessage( int postId = 0, int uId = 0, string uName = "", string date = "", string time = "",
            string message = "", bool showDelete = false, string className = "" ) {
            this.postId = postId;
            this.uId = uId;
            this.uName = uName;
            this.date = date;
            this.time = time;
            this.message = message;
            this.showDelete = showDelete;
            this.className = className;
        }
    }
    
    /// <summary>
    /// Cached per user id in LannoNix.userInfoList, so all messages by one author share one
    /// instance and its avatar.
    /// </summary>
    public class UserInfo {
        
        public int userId;
        public string userName;
        public string avatarUrl;
        /// <summary>
        /// Stays null until GetUserInfo assigns the default image or UpdateMessageList builds an
        /// image from avatarUrl.
        /// </summary>
        public System.Windows.Media.ImageSource avatar;
        
        public System.Windows.Media.ImageSource Avatar { get { return avatar; } }
        
        public UserInfo( int uid = 0, string name = "" ) {
            userId = uid;
            userName = name;
        }
    }
    
    /// <summary>
    /// Holds the session cookies, the newest post id and the latest parsed batch; each request runs
    /// synchronously inside its method, and background threads are started only by
    /// UpdateMessageList and SendMessage.
    /// </summary>
    public class LannoNix  {
        
        //Информация о пользователях
        List< UserInfo > userInfoList;
        //ID последнего сообщения
        int lastPostID;
        //Куки
        CookieContainer cookies;
        //ГСЧ
        Random rnd;
        
        //Список сообщений
        public List< ChatMessage > messageList;
        
        //Состояние авторизации
        bool isLogin = false;
        
        //Аватар по умолчанию
        System.Windows.Media.Imaging.BitmapImage nullAvatar;
        
        /// <summary>
        /// Highest post id accepted so far; it is 0 before the first update, which then asks the
        /// server for posts after id 0.
        /// </summary>
        public int LastPostId { get { return lastPostID; } }
        public bool IsLogin { get { return isLogin; } }
        
        /// <summary>
        /// The default avatar is created once and shared by every UserInfo whose profile gives no
        /// avatar.
        /// </summary>
        public LannoNix( ) {
            lastPostID = 0;
            rnd = new Random( );
            messageList = new List< ChatMessage >( );
            userInfoList = new List< UserInfo >( );
            nullAvatar = new System.Windows.Media.Imaging.BitmapImage( new Uri( "http://welvoza.ru/design/images/nobigavatar.png" ) );
            cookies = new CookieContainer();
        }
        
        /// <summary>
        /// Returns true only when the login response sets both login cookies; on a network error it
        /// returns false without touching isLogin, and on a rejected login it also discards every
        /// cookie gathered so far.
        /// </summary>
        public bool Login( string name, string password ) {
            // Предзагрузка
            HttpWebRequest webRequest = ( HttpWebRequest ) WebRequest.Create( "http://welvoza.ru/" );
            webRequest.Accept = "text/html, application/xml;q=0.9, application/xhtml+xml, image/png, image/webp, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
            webRequest.Headers.Add( "Accept-Language", "ru-RU,ru;q=0.9,en;q=0.8" );
            webRequest.Headers.Add( "Accept-Charset", "utf-8;q=0.7,*;q=0.3" );
            webRequest.Method = "GET";
            webRequest.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64; U; ru) Presto/2.10.229 Version/11.62";
            // Sharing one container lets the cookies from this first GET go out with the login
            // POST that follows.
            webRequest.CookieContainer = cookies;
            webRequest.AllowAutoRedirect = true;
            
            //Ответ на запрос
            HttpWebResponse pingResponse;
            try {
                // This GET only collects the site's initial cookies; its body is never read.
                pingResponse = ( HttpWebResponse ) webRequest.GetResponse( );
            }
            catch( WebException ) {
                // Сайт недоступен
                return false;
            }
            
            //Сохранение кук
            cookies.Add( pingResponse.Cookies );
            pingResponse.Close();
            
            //Авторизация
            webRequest = ( HttpWebRequest ) WebRequest.Create( "http://welvoza.ru/login.php/" );
            webRequest.Headers.Add( "Accept-Language", "ru-RU,ru;q=0.9,en;q=0.8" );
            webRequest.Headers.Add( "Accept-Charset", "utf-8;q=0.7,*;q=0.3" );
            webRequest.Method = "POST";
            webRequest.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64; U; ru) Presto/2.10.229 Version/11.62";
            webRequest.CookieContainer = cookies;
            // Redirects are not followed, so the cookies examined below come from the login
            // response itself.
            webRequest.AllowAutoRedirect = false;
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Date = System.DateTime.Now;
            
            // Запись логина и пароля в запрос
            string data = "do=login&" + "username=" + FormEncode( name ) + "&password=" + FormEncode( password );
            // data is all ASCII after FormEncode, so its character count equals the number of
            // bytes written in windows-1251.
            webRequest.ContentLength = data.Length;
            try {
                StreamWriter requestWriter = new StreamWriter( webRequest.GetRequestStream( ), System.Text.Encoding.GetEncoding( "windows-1251" ) );
                requestWriter.Write( data );
                requestWriter.Flush( );
                requestWriter.Close( );
                
                //Ответ на запрос
                pingResponse = ( HttpWebResponse ) webRequest.GetResponse( );
            }
            catch( WebException ) {
                return false;
            }
            
            //Проверка авторизации
            int tokenCount = 0;
            // Counts the cookies named as either login token, so a response that sets both gives
            // 2.
            for( int i = 0; i < pingResponse.Cookies.Count; i++ ) {
                if( pingResponse.Cookies[ i ].Name == "vb3password" || pingResponse.Cookies[ i ].Name == "vb3userid" ) {
                    tokenCount++;
                }
            }
            
            pingResponse.Close( );
            
            // The login response's cookies are merged into the shared container so every later
            // request carries them.
            if( tokenCount >= 2 ) {
                //Сохранение кук
                cookies.Add( pingResponse.Cookies );
                isLogin = true;
                return true;
            }
            else {
                // A fresh container drops the cookies from the first GET, so the next Login starts
                // from scratch.
                cookies = new CookieContainer();
                isLogin = false;
                return false;
            }
        }
        
        // Кодирование значения поля формы в windows-1251
        private static string FormEncode( string value ) {
            // Percent-encodes the windows-1251 bytes of value and keeps only ASCII letters, digits
            // and - _ . * as they are; "a b" becomes "a%20b" and Cyrillic я (byte 0xFF) becomes
            // "%FF". Null is treated as empty.
            StringBuilder sb = new StringBuilder( );
            foreach( byte b in Encoding.GetEncoding( "windows-1251" ).GetBytes( value ?? "" ) ) {
                // The cast to char only serves the range checks; bytes of 0x80 and above never
                // fall in them and are always escaped.
                char c = ( char ) b;
                if( ( c >= 'a' && c <= 'z' ) || ( c >= 'A' && c <= 'Z' ) || ( c >= '0' && c <= '9' ) || c == '-' || c == '_' || c == '.' || c == '*' )
                    sb.Append( c );
                else
                    sb.Append( '%' ).Append( b.ToString( "X2" ) );
            }
            return sb.ToString( );
        }
        
        // Получить информацию о пользователе
        private UserInfo GetUserInfo( int userId, string userName = "" ) {
            // Looks up or creates the cached UserInfo for userId; a new entry is added before its
            // profile is fetched, so a concurrent caller for the same id gets the same object,
            // possibly before its avatar fields are set.
            UserInfo info;
            // Проверка на наличие данных о пользователе в списке
            lock( userInfoList ) {
                info = userInfoList.Find( f => f.userId == userId );
                if( info != null )
                    return info;
                
                // userName is stored only when the entry is created; later calls with another name
                // return the first one.
                info = new UserInfo( userId, userName );
                userInfoList.Add( info );
            }
            
            // The profile request runs outside the lock, so other lookups are not held up by the
            // network.
            HttpWebRequest webRequest = ( HttpWebRequest ) WebRequest.Create( "http://welvoza.ru/forum/member.php?u=" + userId.ToString( ) );
            webRequest.Accept = "text/html, application/xml;q=0.9, application/xhtml+xml, image/png, image/webp, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
            webRequest.Headers.Add( "Accept-Language", "ru-RU,ru;q=0.9,en;q=0.8" );
            webRequest.Headers.Add( "Accept-Charset", "utf-8;q=0.7,*;q=0.3" );
            webRequest.Method = "GET";
            webRequest.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64; U; ru) Presto/2.10.229 Version/11.62";
            webRequest.CookieContainer = cookies;
            webRequest.AllowAutoRedirect = true;
                        
            //Отправка запроса и получение ответа
            HttpWebResponse response;
            try {
                response = ( HttpWebResponse ) webRequest.GetResponse( );
            }
            catch( WebException ) {
                // Страница профиля недоступна: аватар по умолчанию
                info.avatar = nullAvatar;
                // The entry stays cached with the default avatar, so a profile that failed to load
                // is not fetched again.
                return info;
            }
                        
            //Чтение страницы профиля
            string answer = "";
            using( var webReader = new StreamReader( response.GetResponseStream( ), System.Text.Encoding.GetEncoding( "windows-1251" ) ) ) {
                answer = webReader.ReadToEnd( );
            }
            response.Close( );

            // Matches the start of an img tag whose src begins with this user's avatar path, e.g.
            // avatar/avatar42_ for user 42.
            string userPhoto = "<img src=\"avatar/avatar" + userId.ToString( ) + "_";
            int index = answer.IndexOf( userPhoto );
            if( index >= 0 ) {
                //Путь до аватара
                int start = answer.IndexOf( "\"", index ) + 1;
                // start lies just past the src attribute's opening quote and the path runs to the
                // next quote, so the stored value is the bare relative path such as
                // avatar/avatar42_ plus the rest up to that quote.
                userPhoto = answer.Substring( start, answer.IndexOf( "\"", start + 1 ) - start );
                info.avatarUrl = userPhoto;
                
                // Only the default image is set here; a found path leaves avatar null until
                // UpdateMessageList loads it.
                if( userPhoto == null || userPhoto == "" )
                    info.avatar = nullAvatar;
            }
            else
                info.avatar = nullAvatar;
            return info;
        }
        
        // Получить список сообщений
        string GetMessages( int msgId ) {
            //Запрос списка сообщений
            HttpWebRequest webRequest = ( HttpWebRequest ) WebRequest.Create( "http://welvoza.ru/forum/shoutbox.php/?do=main_js&shoutid=" + msgId.ToString( ) + "&showreports=1&r=" + rnd.Next( 0, 10000 ).ToString( ) );
            // Asks for posts after msgId; the random r value gives each poll a different URL even
            // when msgId is unchanged. The raw text is returned, or an empty string when the
            // request fails.
            webRequest.Accept = "text/html, application/xml;q=0.9, application/xhtml+xml, image/png, image/webp, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
            webRequest.Headers.Add( "Accept-Language", "ru-RU,ru;q=0.9,en;q=0.8" );
            webRequest.Method = "GET";
            webRequest.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64; U; ru) Presto/2.10.229 Version/11.62";
            webRequest.CookieContainer = cookies;
            webRequest.AllowAutoRedirect = true;
            
            //Отправка запроса и получение ответа
            HttpWebResponse response;
            try {
                response = ( HttpWebResponse ) webRequest.GetResponse( );
            }
            catch( WebException ) {
                // Сайт недоступен: сообщений нет
                return "";
            }
            
            //Список сообщенией
            string answer = "";
            using( var webReader = new StreamReader( response.GetResponseStream( ), System.Text.Encoding.GetEncoding( "windows-1251" ) ) ) {
                answer = webReader.ReadToEnd( );
            }
            response.Close( );
            
            // Update treats an empty answer as nothing new and leaves messageList as it is.
            return answer;
        }
        
        //Получить часть текста
        public string GetString( string s ) {
            // Drops the first two characters and the last one, so "ab123c" gives "123"; null
            // yields an empty string, while input shorter than 3 yields null.
            if( s == null ) return "";
            if( s.Length < 3 ) return null;
            return s.Substring( 2, s.Length - 3 );
        }
        
        //Удалить теги из строки
        public string StripHTML( string str ) {
            // Removes each tag with the lazy pattern, so "a<b>c</b>" becomes "ac"; since . does
            // not match a newline, a tag split across lines is left in place. Any exception, such
            // as one for null input, gives an empty string.
            try {
                const string pattern = @"<.*?>";
                return Regex.Replace( str, pattern, string.Empty );
            }
            catch {
                return string.Empty;
            }
        }
        
        //Обработать строку и получить из неё сообщение
        public ChatMessage ParseStringToMsg( string s ) {
            // Returns null for null, empty or shorter-than-20 input, and when fewer than 8 fields
            // result.
            if( s == null || s == "" ) return null;
            if( s.Length < 20 ) return null;
            
            //Удаление лишнего и разделение на параметры
            s = s.Substring( 16, s.Length - 18 );
            // The text left after cutting 16 leading and 2 trailing characters is split on commas
            // outside double quotes.
            List< string > pars = new List< string >( );
            bool inQuotes = false;
            bool esc = false;
            string part = "";
            // A backslash copies the next character literally and quotes toggle quoting and are
            // dropped; 1,"a,b",x\"y gives the fields 1, a,b and x"y.
            for( int i = 0; i < s.Length; i++ ) {
                if( esc ) {
                    part += s[ i ];
                    esc = false;
                }
                else if( s[ i ] == '\\' ) esc = true;
                else if( s[ i ] == '\"' ) inQuotes = !inQuotes;
                else if( s[ i ] == ',' && !inQuotes ) {
                    pars.Add( part );
                    part = "";
                }
                else part += s[ i ];
            }
            // The last field has no trailing comma, so it is added after the loop; empty text
            // still gives one field.
            pars.Add( part );
            
            //Создание сообщения
            if( pars.Count >= 8 ) {
                ChatMessage msg = new ChatMessage( );
                // A field that fails to parse leaves the id at 0, and likewise the flag below at
                // false.
                int.TryParse( pars[ 0 ], out msg.postId );
                int.TryParse( pars[ 1 ], out msg.uId );
                
                msg.uName = pars[ 2 ];
                msg.date = pars[ 3 ];
                msg.time = pars[ 4 ];
                // Only the message text has tags removed; the name and other fields keep the text
                // as parsed.
                msg.message = StripHTML( pars[ 5 ] );
                
                bool.TryParse( pars[ 6 ], out msg.showDelete );
                
                msg.className = pars[ 7 ];
                return msg;
            }
            return null;
        }
        
        //Обновить список сообщений
        void Update( object data ) {
            //Строка со списком сообщений, загружается без блокировки списка
            int postId = lastPostID;
            // lastPostID is copied before the slow request so the check inside the lock can tell
            // whether another update finished meanwhile; if so this response is dropped.
            string m = GetMessages( postId );
            // A failed or empty request returns without clearing messageList, so the previous
            // batch stays in it.
            if( m == null || m == "" ) return;
            
            //Обратиться к обьекту синхронизации
            lock( messageList ) {
                //Список уже обновлён другим потоком
                if( postId != lastPostID ) return;

                //Список сообщений
                string[] msgList = m.Split( "\n".ToCharArray( ) );
                
                //Очистить и обработать список сообщений
                messageList.Clear( );
                // messageList was just cleared, so after this loop it holds only this batch's new
                // posts rather than the whole history.
                foreach( string s in msgList ) {
                    ChatMessage msg = ParseStringToMsg( s );
                    if( msg == null ) continue;
                    
                    //Добавить новое сообщение в список
                    if( msg.postId > lastPostID ) {
                        msg.userInfo = GetUserInfo( msg.uId, msg.uName );
                        messageList.Add( msg );
                        lastPostID = msg.postId;
                    }
                }
            }
        }
        
        //Отправить сообщение
        void Send( object data ) {
            
            //Обращение к сайту
            HttpWebRequest webRequest = ( HttpWebRequest ) WebRequest.Create( "http://welvoza.ru/forum/shoutbox.php" );
            // Posts data.ToString() as a new shoutbox message with the session cookies; a network
            // error is swallowed, so the caller gets no sign of failure.
            webRequest.Accept = "text/html, application/xml;q=0.9, application/xhtml+xml, image/png, image/webp, image/jpeg, image/gif, image/x-xbitmap, */*;q=0.1";
            webRequest.Headers.Add( "Accept-Language", "ru-RU,ru;q=0.9,en;q=0.8" );
            webRequest.Method = "POST";
            webRequest.UserAgent = "Opera/9.80 (Windows NT 6.1; WOW64; U; ru) Presto/2.10.229 Version/11.62";
            webRequest.CookieContainer = cookies;
            webRequest.AllowAutoRedirect = true;
            
            //Запись сообщения
            webRequest.ContentType = "application/x-www-form-urlencoded";
            string postData = "s=&do=doaddnew&visible=1&showreports=1&message=" + FormEncode( data.ToString( ) ) + "&hide=0&js=1";
            // postData is ASCII after FormEncode, so its length is also its byte count.
            webRequest.ContentLength = postData.Length;
            try {
                StreamWriter requestWriter = new StreamWriter( webRequest.GetRequestStream( ), System.Text.Encoding.GetEncoding( "windows-1251" ) );
                requestWriter.Write( postData );
                requestWriter.Flush( );
                requestWriter.Close( );
                
                //Ответ
                HttpWebResponse response = ( HttpWebResponse ) webRequest.GetResponse( );
                // The response is closed unread; only its arrival matters.
                response.Close( );
            }
            catch( WebException ) {
                // Сайт недоступен: сообщение не отправлено
            }
        }
        
        //Отправить сообщение
        public void SendMessage( string msg ) {
            // Each call starts its own thread, so two quick sends may reach the server in either
            // order.
            Thread send = new Thread( new ParameterizedThreadStart( Send ) );
            send.Start( msg );
        }
        
        //Обновить список сообщений
        public void UpdateMessageList( ) {
            // Does nothing before a successful Login.
            if( !isLogin ) return;
            
            // Update runs in the background and is not awaited; the loop below works on whatever
            // messageList holds once it gets the lock, which may be the previous batch or the new
            // one.
            Thread update = new Thread( new ParameterizedThreadStart( Update ) );
            update.Start( );
        
            //Загрузка аватаров
            lock( messageList ) {
                // Builds an image from each author's relative avatar path under the forum base
                // address, replacing any image built earlier; entries without a path keep their
                // current avatar.
                for( int i = 0; i < messageList.Count; i++ )
                    if( !string.IsNullOrEmpty( messageList[ i ].userInfo.avatarUrl ) )
                        messageList[ i ].userInfo.avatar = new BitmapImage( new Uri( "http://welvoza.ru/forum/" + messageList[ i ].userInfo.avatarUrl ) );
            }
        }
    }
}
