#pragma warning disable 1591

using System;
using System.Windows.Input;

namespace LorvaVel {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        private LannoNix.LannoNix chat;
        private System.Windows.Threading.DispatcherTimer updateTimer;
        
        #line 8 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.ListBox MessageBox;
        
        #line default
        #line hidden
        
        
        #line 16 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBox MessageText;
        
        #line default
        #line hidden
        
        
        #line 17 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button SendBtn;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Image AvatarPreview;
        
        #line default
        #line hidden
        
        
        #line 25 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.TextBox UserName;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.PasswordBox UserPassword;
        
        #line default
        #line hidden
        
        
        #line 27 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button LoginBtn;
        
        #line default
        #line hidden
        
        
        #line 29 "..\..\MainWindow.xaml"
        internal System.Windows.Controls.Button UpdateButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        public void AddKeyBinding( System.Windows.UIElement element, Action< object > action, System.Windows.Input.Key key, System.Windows.Input.ModifierKeys modifiers ) {
            element.InputBindings.Add( new System.Windows.Input.KeyBinding( new SimpleCommand( action ), key, modifiers ) );
        }
        
        public class SimpleCommand : System.Windows.Input.ICommand {
            private Action< object > execute;
            public SimpleCommand( Action< object > execute ) {
                this.execute = execute;
            }
            public void Execute( object data ) {
                execute( data );
            }
            public bool CanExecute( object data ) {
                return true;
            }
            public event System.EventHandler CanExecuteChanged;
        }
        
        public MainWindow() {
            InitializeComponent( );
            
            Height = 171;
            MaxHeight = Height;
            MinHeight = Height;
            
            MessageText.Visibility = System.Windows.Visibility.Hidden;
            SendBtn.Visibility = System.Windows.Visibility.Hidden;
            MessageBox.Visibility = System.Windows.Visibility.Hidden;
            UpdateButton.Visibility = System.Windows.Visibility.Hidden;
            
            chat = new LannoNix.LannoNix( );
            updateTimer = new System.Windows.Threading.DispatcherTimer( );
            updateTimer.Interval = new TimeSpan( 0, 0, 0, 0, 3000 );
            updateTimer.Tick += new EventHandler( updateTimer_Tick );
            updateTimer.Start( );
            
            AddKeyBinding( MessageText, ( f => SendBtn_Click( null, null ) ),
                Key.Return, System.Windows.Input.ModifierKeys.Shift );
            
            AddKeyBinding( UserPassword, f => { if( !chat.IsLogin ) LoginBtn_Click( null, null ); },
                Key.Return, System.Windows.Input.ModifierKeys.None );
            
            AddKeyBinding( this, f => { if( chat.IsLogin ) updateTimer_Tick( null, null ); },
                Key.R, System.Windows.Input.ModifierKeys.Control );
        }
        
        private void updateTimer_Tick( object sender, EventArgs e ) {
            chat.UpdateMessageList( );
            
            foreach( LannoNix.ChatMessage msg in chat.messageList ) {
                if( MessageBox.Items.Count > 0 && msg.postId > ( MessageBox.Items[0] as LannoNix.ChatMessage ).postId )
                    MessageBox.Items.Insert( 0, msg );
                else if( MessageBox.Items.Count == 0 )
                    MessageBox.Items.Add( msg );
                else
                    break;
            }
        }
        
        private void SendBtn_Click( object sender, System.Windows.RoutedEventArgs e ) {
            if( MessageText.Text == "" ) return;
            chat.SendMessage( MessageText.Text );
            MessageText.Text = "";
            updateTimer_Tick( null, null );
        }
        
        private void Image_MouseEnter( object sender, System.Windows.Input.MouseEventArgs e ) {
            AvatarPreview.Visibility = System.Windows.Visibility.Visible;
            AvatarPreview.Source = ( sender as System.Windows.Controls.Image ).Source;
        }
        
        private void Image_MouseLeave( object sender, System.Windows.Input.MouseEventArgs e ) {
            AvatarPreview.Visibility = System.Windows.Visibility.Hidden;
        }
        
        private void LoginBtn_Click( object sender, System.Windows.RoutedEventArgs e ) {
            if( chat.Login( UserName.Text, UserPassword.Password ) ) {
                Height = 350;
                MaxHeight = Double.PositiveInfinity;
                MinHeight = 250;
                
                MessageText.Visibility = System.Windows.Visibility.Visible;
                SendBtn.Visibility = System.Windows.Visibility.Visible;
                MessageBox.Visibility = System.Windows.Visibility.Visible;
                UpdateButton.Visibility = System.Windows.Visibility.Visible;
                
                LoginBtn.Visibility = System.Windows.Visibility.Hidden;
                UserName.Visibility = System.Windows.Visibility.Hidden;
                UserPassword.Visibility = System.Windows.Visibility.Hidden;
            }
            else
                System.Windows.MessageBox.Show( "Не верный логин или пароль" );
        }
        
        private void MessageText_KeyDown( object sender, System.Windows.Input.KeyEventArgs e ) {
        }
        
        private void UpdateButton_Click( object sender, System.Windows.RoutedEventArgs e ) {
            updateTimer_Tick( null, null );
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/LorvaVel;component/mainwindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\MainWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MessageBox = ((System.Windows.Controls.ListBox)(target));
            return;
            case 3:
            this.MessageText = ((System.Windows.Controls.TextBox)(target));
            
            #line 16 "..\..\MainWindow.xaml"
            this.MessageText.KeyDown += new System.Windows.Input.KeyEventHandler(this.MessageText_KeyDown);
            
            #line default
            #line hidden
            return;
            case 4:
            this.SendBtn = ((System.Windows.Controls.Button)(target));
            
            #line 17 "..\..\MainWindow.xaml"
            this.SendBtn.Click += new System.Windows.RoutedEventHandler(this.SendBtn_Click);
            
            #line default
            #line hidden
            return;
            case 5:
            this.AvatarPreview = ((System.Windows.Controls.Image)(target));
            return;
            case 6:
            this.UserName = ((System.Windows.Controls.TextBox)(target));
            return;
            case 7:
            this.UserPassword = ((System.Windows.Controls.PasswordBox)(target));
            return;
            case 8:
            this.LoginBtn = ((System.Windows.Controls.Button)(target));
            
            #line 27 "..\..\MainWindow.xaml"
            this.LoginBtn.Click += new System.Windows.RoutedEventHandler(this.LoginBtn_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.UpdateButton = ((System.Windows.Controls.Button)(target));
            
            #line 29 "..\..\MainWindow.xaml"
            this.UpdateButton.Click += new System.Windows.RoutedEventHandler(this.UpdateButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            
            #line 12 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter);
            
            #line default
            #line hidden
            
            #line 13 "..\..\MainWindow.xaml"
            ((System.Windows.Controls.Image)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

namespace LorvaVel.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LorvaVel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
