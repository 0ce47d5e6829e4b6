<%@ Page Language="C#" %>
<% new ICore.IRandomCode().GetValidateCode(); %>
