using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Configuration;

namespace Calvirel.VelsaVex.Model {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegistrationServiceSoapBinding", Namespace="http://203.0.113.10:8080/registration-test/services/RegistrationService")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SecretQuestion))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AgeGroup))]
    public class RegistrationServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback registrationConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback registerProductOwnerOperationCompleted;
        
        private System.Threading.SendOrPostCallback makeBestFriendsOperationCompleted;

        private registrationConfigCompletedEventHandler registrationConfigCompletedEvent;

        private registerProductOwnerCompletedEventHandler registerProductOwnerCompletedEvent;

        private makeBestFriendsCompletedEventHandler makeBestFriendsCompletedEvent;
        
        /// <remarks/>
        public RegistrationServiceService() {
            string url = ConfigurationManager.AppSettings["Calvirel.VelsaVex.Service"];
            if (url != null)
            {
                this.Url = url;
            }
            else
            {
                this.Url = "http://203.0.113.10:8080/registration-test/services/RegistrationService";
            }
        }
        
        /// <remarks/>
        public event registrationConfigCompletedEventHandler registrationConfigCompleted {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.registrationConfigCompletedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.registrationConfigCompletedEvent -= value;
            }
        }
        
        /// <remarks/>
        public event registerProductOwnerCompletedEventHandler registerProductOwnerCompleted {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.registerProductOwnerCompletedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.registerProductOwnerCompletedEvent -= value;
            }
        }
        
        /// <remarks/>
        public event makeBestFriendsCompletedEventHandler makeBestFriendsCompleted {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.makeBestFriendsCompletedEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.makeBestFriendsCompletedEvent -= value;
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://user.ws.web.service.example", ResponseNamespace="http://203.0.113.10:8080/registration-test/services/RegistrationService")]
        [return: System.Xml.Serialization.SoapElementAttribute("registrationConfigReturn")]
        public RegistrationConfigResponse registrationConfig() {
            object[] results = this.Invoke("registrationConfig", new object[0]);
            return ((RegistrationConfigResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginregistrationConfig(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registrationConfig", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public RegistrationConfigResponse EndregistrationConfig(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RegistrationConfigResponse)(results[0]));
        }
        
        /// <remarks/>
        public void registrationConfigAsync() {
            this.registrationConfigAsync(null);
        }
        
        /// <remarks/>
        public void registrationConfigAsync(object userState) {
            if ((this.registrationConfigOperationCompleted == null)) {
                this.registrationConfigOperationCompleted = new System.Threading.SendOrPostCallback(this.OnregistrationConfigOperationCompleted);
            }
            this.InvokeAsync("registrationConfig", new object[0], this.registrationConfigOperationCompleted, userState);
        }
        
        private void OnregistrationConfigOperationCompleted(object arg) {
            if ((this.registrationConfigCompletedEvent != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.registrationConfigCompletedEvent(this, new registrationConfigCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://user.ws.web.service.example", ResponseNamespace="http://203.0.113.10:8080/registration-test/services/RegistrationService")]
        [return: System.Xml.Serialization.SoapElementAttribute("registerProductOwnerReturn")]
        public RegisterProductOwnerResponse registerProductOwner(RegisterProductOwnerRequest request) {
            object[] results = this.Invoke("registerProductOwner", new object[] {
                        request});
            return ((RegisterProductOwnerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginregisterProductOwner(RegisterProductOwnerRequest request, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registerProductOwner", new object[] {
                        request}, callback, asyncState);
        }
        
        /// <remarks/>
        public RegisterProductOwnerResponse EndregisterProductOwner(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RegisterProductOwnerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void registerProductOwnerAsync(RegisterProductOwnerRequest request) {
            this.registerProductOwnerAsync(request, null);
        }
        
        /// <remarks/>
        public void registerProductOwnerAsync(RegisterProductOwnerRequest request, object userState) {
            if ((this.registerProductOwnerOperationCompleted == null)) {
                this.registerProductOwnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnregisterProductOwnerOperationCompleted);
            }
            this.InvokeAsync("registerProductOwner", new object[] {
                        request}, this.registerProductOwnerOperationCompleted, userState);
        }
        
        private void OnregisterProductOwnerOperationCompleted(object arg) {
            if ((this.registerProductOwnerCompletedEvent != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.registerProductOwnerCompletedEvent(this, new registerProductOwnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://user.ws.web.service.example", ResponseNamespace="http://203.0.113.10:8080/registration-test/services/RegistrationService")]
        [return: System.Xml.Serialization.SoapElementAttribute("makeBestFriendsReturn")]
        public MakeBestFriendsResponse makeBestFriends(MakeBestFriendsRequest request) {
            object[] results = this.Invoke("makeBestFriends", new object[] {
                        request});
            return ((MakeBestFriendsResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginmakeBestFriends(MakeBestFriendsRequest request, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("makeBestFriends", new object[] {
                        request}, callback, asyncState);
        }
        
        /// <remarks/>
        public MakeBestFriendsResponse EndmakeBestFriends(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MakeBestFriendsResponse)(results[0]));
        }
        
        /// <remarks/>
        public void makeBestFriendsAsync(MakeBestFriendsRequest request) {
            this.makeBestFriendsAsync(request, null);
        }
        
        /// <remarks/>
        public void makeBestFriendsAsync(MakeBestFriendsRequest request, object userState) {
            if ((this.makeBestFriendsOperationCompleted == null)) {
                this.makeBestFriendsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmakeBestFriendsOperationCompleted);
            }
            this.InvokeAsync("makeBestFriends", new object[] {
                        request}, this.makeBestFriendsOperationCompleted, userState);
        }
        
        private void OnmakeBestFriendsOperationCompleted(object arg) {
            if ((this.makeBestFriendsCompletedEvent != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.makeBestFriendsCompletedEvent(this, new makeBestFriendsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class RegistrationConfigResponse {
        
        private AgeGroup[] ageGroupsField;
        
        private string[] messageField;
        
        private string[] messagesField;
        
        private SecretQuestion[] secretQuestionsField;
        
        private string statusField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public AgeGroup[] ageGroups {
            get {
                return this.ageGroupsField;
            }
            set {
                this.ageGroupsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] messages {
            get {
                return this.messagesField;
            }
            set {
                this.messagesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public SecretQuestion[] secretQuestions {
            get {
                return this.secretQuestionsField;
            }
            set {
                this.secretQuestionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class AgeGroup {
        
        private System.Nullable<int> idField;
        
        private string nameField;
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<int> id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class RegisterProductOwnerRequest {
        
        private string registrationCodeField;
        
        private string screenNameField;
        
        private string passwordField;
        
        private System.Nullable<int> secretQuestionIdField;
        
        private string answerField;
        
        private System.Nullable<int> ageGroupIdField;
        
        private System.Nullable<bool> existingUserField;
        
        private string hashedRegistrationCodeField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string registrationCode {
            get {
                return this.registrationCodeField;
            }
            set {
                this.registrationCodeField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string screenName {
            get {
                return this.screenNameField;
            }
            set {
                this.screenNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<int> secretQuestionId {
            get {
                return this.secretQuestionIdField;
            }
            set {
                this.secretQuestionIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string answer {
            get {
                return this.answerField;
            }
            set {
                this.answerField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<int> ageGroupId {
            get {
                return this.ageGroupIdField;
            }
            set {
                this.ageGroupIdField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<bool> existingUser {
            get {
                return this.existingUserField;
            }
            set {
                this.existingUserField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string hashedRegistrationCode {
            get {
                return this.hashedRegistrationCodeField;
            }
            set {
                this.hashedRegistrationCodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class RegisterProductOwnerResponse {
        
        private string[] messagesField;
        
        private string statusField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] messages {
            get {
                return this.messagesField;
            }
            set {
                this.messagesField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class MakeBestFriendsRequest {
        
        private string ownerScreenNameField;
        
        private string ownerPasswordField;
        
        private string friendScreenNameField;
        
        private string friendHashedRegistrationCodeField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ownerScreenName {
            get {
                return this.ownerScreenNameField;
            }
            set {
                this.ownerScreenNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ownerPassword {
            get {
                return this.ownerPasswordField;
            }
            set {
                this.ownerPasswordField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string friendScreenName {
            get {
                return this.friendScreenNameField;
            }
            set {
                this.friendScreenNameField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string friendHashedRegistrationCode {
            get {
                return this.friendHashedRegistrationCodeField;
            }
            set {
                this.friendHashedRegistrationCodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class MakeBestFriendsResponse {
        
        private string[] messagesField;
        
        private string statusField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] messages {
            get {
                return this.messagesField;
            }
            set {
                this.messagesField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://ws.user.service.example")]
    public class SecretQuestion {
        
        private System.Nullable<int> idField;
        
        private string questionField;
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public System.Nullable<int> id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string question {
            get {
                return this.questionField;
            }
            set {
                this.questionField = value;
            }
        }
    }
}
