namespace Calvirel.VelsaVex.Model {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void makeBestFriendsCompletedEventHandler(object sender, makeBestFriendsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void registerProductOwnerCompletedEventHandler(object sender, registerProductOwnerCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void registrationConfigCompletedEventHandler(object sender, registrationConfigCompletedEventArgs e);
}
