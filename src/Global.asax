<%@ Application Codebehind="Global.asax.cs" Inherits="EvriMex.MvcApplication" Language="C#" %>
