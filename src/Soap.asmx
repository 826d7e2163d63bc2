<%@ WebService Language="C#" Class="SertService.Soap" %>
