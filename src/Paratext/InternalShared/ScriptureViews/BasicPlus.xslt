<?xml version="1.0" encoding="utf-8"?>
<!-- The BasicPlus view: the Basic view with figures, editable. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="view:Standard.xslt"/>
	<xsl:variable name="showMilestones" select="false()"/>
</xsl:stylesheet>
