<%@ Application Inherits="CALVADOR.Example.MvcApplication" Language="C#" %>
