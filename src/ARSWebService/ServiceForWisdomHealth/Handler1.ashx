<%@ WebHandler Language="C#" Class="ARSWebService.ServiceForWisdomHealth.Handler1" %>
