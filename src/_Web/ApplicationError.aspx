<%@ Page Language="C#" %>
<html><body><h1>Application error</h1><p>The request could not be processed. Please contact the administrator.</p></body></html>
